#region Preprocessor Directives

#region .NET / Portable

// Detect .NET or Portable
#if (DOTNET35 || DOTNET40 || DOTNET45 || MONODROID || MONOTOUCH || MONOMAC || XAMARIN_IOS || XAMARIN_MAC || XAMARIN_ANDROID || MONO || UNITY || ANDROID || IOS || PORTABLE || PORTABLE40)
// Even when System.Core is included in Unity, we cannot use System.Linq.Expressions,
// so we still need a compiler directive specifically for Unity.
#if ((DOTNET35 || DOTNET40 || DOTNET45 || MONODROID || MONOTOUCH || MONOMAC || XAMARIN_IOS || XAMARIN_MAC || XAMARIN_ANDROID || UNITY || MONO || ANDROID || IOS) && !PORTABLE)
#define EXPRESSIONS
#endif
#else
#define EXPRESSIONS
#endif

#endregion

#region Exceptions

#if NETFX_CORE || WINDOWS_APP || WINDOWS_PHONE || WINDOWS_PHONE_APP || WINDOWS_PHONE_81
// Windows Store Apps / Windows Phone 8
#define EXCEPTIONS
#elif WINDOWS_PHONE
// Windows Phone 7.x

#elif NET35
// .NET 3.5

#elif NET40
// .NET 4.0 / Silverlight 5
#define EXCEPTIONS
#elif SILVERLIGHT
// Silverlight 4 and below
#define EXCEPTIONS
#else
// Assume everything else, defaults - .NET 4.x / PCL and anything new.
#define EXCEPTIONS
#endif
#endregion

#region Auto Registration

#if NETFX_CORE || WINDOWS_APP || WINDOWS_PHONE_APP || SILVERLIGHT || WINDOWS_PHONE_81 || DOTNET45 || PORTABLE40
#define USE_ASSEMBLY_SCANNING
#elif WINDOWS_PHONE
#elif NET35
#elif NET40
#define USE_ASSEMBLY_SCANNING
#else
#define USE_ASSEMBLY_SCANNING
#endif

#endregion

#region Reflection work around

#if WINDOWS_PHONE || NETFX_CORE || WINDOWS_APP || WINDOWS_PHONE_81
#define RESOLVE_OPEN_GENERICS
#endif

#endregion

#region dynamic + ExpandoObject

#if NET35
#elif NET40
// .NET 4.0 / Silverlight 5
#define USE_DYNAMIC
#elif SILVERLIGHT
// Silverlight 4 and below

#else
#define USE_DYNAMIC
#endif

#region Limited visibility of ResolveAll<T>() to preserve API compatibility

#if SILVERLIGHT || WINDOWS_PHONE
#define RESOLVEALL_WEAK
#endif
#endregion

#endregion

#region ReflectionPermission

#if PORTABLE
#elif PORTABLE40
#elif SILVERLIGHT
#elif NETFX_CORE || WINDOWS_APP || WINDOWS_PHONE_APP || WINDOWS_PHONE_81
#else
#define USE_REFLECTION_PERMISSION
#endif

#endregion

#region ConcurrentDictionary: .NET 4.0 or greater, or NETFX_CORE / WINDOWS_APP

#if NET35 || WINDOWS_PHONE || SILVERLIGHT
#elif DOTNET40 || NET40
#define USE_CONCURRENT_DICT
#elif PORTABLE40
#elif WINDOWS_PHONE
#else
#define USE_CONCURRENT_DICT
#endif
#endregion

#region ReaderWriterLock API style
#if DOTNET35 || DOTNET40 || DOTNET45  || NET35 || NET40 || XAMARIN_IOS || XAMARIN_ANDROID || MONODROID || MONOTOUCH || MONOMAC || XAMARIN_MAC || WINDOWS_PHONE || SILVERLIGHT || UNITY || MONO || IOS || ANDROID || WINDOWS_APP || WINDOWS_PHONE_APP || WINDOWS_PHONE_81 || NETFX_CORE
#define READER_WRITER_CLASSIC_API
#elif PORTABLE || PCL
#define READER_WRITER_RECENT_API
#endif
#endregion

#endregion

using System.Linq.Expressions;
#if !PORTABLE
using System.Dynamic;
#endif
#if USE_ASSEMBLY_SCANNING
#if WINDOWS_APP || NETFX_CORE || WINDOWS_PHONE_81 || XAMARIN_ANDROID || MONODROID
#endif
#endif
#if USE_REFLECTION_PERMISSION
using System.Security.Permissions;
#endif

namespace TinyIoC
{
    #region TinyIoC "Busy Box" IoC Container

    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail,
    }

    public enum DuplicateImplementationActions
    {
        RegisterSingle,
        RegisterMultiple,
        Fail,
    }

    public enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly,
    }
}
#endregion
