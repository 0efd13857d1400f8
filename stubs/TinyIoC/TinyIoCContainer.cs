// Stand-in for the container part of TinyIoC's single file (the head of that file is in
// DrareVia.Core/TinyIoC): instances registered by type and resolved by type. Compiled
// into DrareVia.Core, as TinyIoC itself is.
using System;
using System.Collections.Generic;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        private readonly Dictionary<Type, object> registrations = new Dictionary<Type, object>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        /// <summary>
        /// Registering a type again replaces the instance held for it.
        /// </summary>
        public void Register<RegisterType, RegisterImplementation>(RegisterImplementation instance)
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            lock (registrations)
            {
                registrations[typeof(RegisterType)] = instance;
            }
        }

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            Register<RegisterType, RegisterType>(instance);
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            lock (registrations)
            {
                if (registrations.TryGetValue(typeof(ResolveType), out var instance))
                {
                    return (ResolveType)instance;
                }
            }
            throw new InvalidOperationException("Unable to resolve type: " + typeof(ResolveType).FullName);
        }
    }
}
