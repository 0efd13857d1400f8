using System;

namespace SQLite
{
    /// <summary>
    /// Bit flags, so values can be combined. AllImplicit equals ImplicitPK | ImplicitIndex.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        /// <summary>
        /// No implicit keys or indexes.
        /// </summary>
        None = 0x0,
        /// <summary>
        /// Treats a column named Id as the primary key without an attribute.
        /// </summary>
        ImplicitPK = 0x1,
        /// <summary>
        /// Indexes columns whose names end in Id without an attribute.
        /// </summary>
        ImplicitIndex = 0x2,
        /// <summary>
        /// Equals 0x1 | 0x2.
        /// </summary>
        AllImplicit = 0x3,
        /// <summary>
        /// Makes an implicit integer primary key auto-increment.
        /// </summary>
        AutoIncPK = 0x4,
    }

    /// <summary>
    /// Open flags for <see cref="SQLiteConnection"/> constructors
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        // Open the database for reading only
        ReadOnly = 0x00000001,
        // Open the database for reading and writing
        ReadWrite = 0x00000002,
        // if database does not exist - create one
        Create = 0x00000004,
        /// <summary>
        /// Opens the connection without SQLite's own locking, so the caller must serialize access.
        /// </summary>
        NoMutex = 0x00008000,
        // fully serialized database operations
        FullMutex = 0x00010000,
        /// <summary>
        /// Lets connections in one process share a single cache. PrivateCache is the opposite.
        /// </summary>
        SharedCache = 0x00020000,
        // each database is doing own cache
        PrivateCache = 0x00040000,

        /// <summary>
        /// Opens a file, which will be stored fully-protected on the device using
        /// the <see href="http://developer.apple.com/library/ios/DOCUMENTATION/Security/Reference/keychainservices/Reference/reference.html#//apple_ref/doc/uid/TP30000898-CH5g-SW8"> Keychain Services Protection Classes </see>.
        /// This is only relevant on iOS.
        /// </summary>
        ProtectionComplete = 0x00100000,

        /// <summary>
        /// Opens a file (on iOS), which will be stored fully-protected on the device using the 
        /// <see href="http://developer.apple.com/library/ios/DOCUMENTATION/Security/Reference/keychainservices/Reference/reference.html#//apple_ref/doc/uid/TP30000898-CH5g-SW8"> Keychain Services Protection Classes </see>.
        /// This is only relevant on iOS.  When a user device goes to sleep or locks, files with this protection
        /// will be unusable until the user enters the correct passcode to decrypt the file.  If an application tries
        /// to acccess a file while the device is in this locked state, the tasks will fail.
        /// If the database file is already open and stays open when the device is locked, it will closed and any pending
        /// writes will be flushed to disk.
        /// </summary>
        ProtectionCompleteUnlessOpen = 0x00200000,

        /// <summary>
        /// Opens a file (on iOS), which will be stored fully-protected on the device using the
        /// <see href="http://developer.apple.com/library/ios/DOCUMENTATION/Security/Reference/keychainservices/Reference/reference.html#//apple_ref/doc/uid/TP30000898-CH5g-SW8"> Keychain Services Protection Classes </see>.
        /// This is only relevant on iOS.  This protection class is used for files that need to be accesssed in the background
        /// while the device may be locked. One example could be an app that tracks movements using a geofence and stores these
        /// in a sqlite database.  A SQLiteConnection using this protection level can be opened after locked, so long as it had been
        /// opened once before, and until the device is restarted.
        /// </summary>
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,

        /// <summary>
        /// Opens a file, which will use the file systems default protection level.  This is only relevant on iOS.
        /// The default protection is <see href="http://developer.apple.com/library/ios/DOCUMENTATION/Security/Reference/keychainservices/Reference/reference.html#//apple_ref/doc/uid/TP30000898-CH5g-SW8">       NSFileProtectionComplete </see>.
        /// </summary>
        ProtectionNone = 0x00400000

    }
}
