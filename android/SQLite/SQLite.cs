/*
 * Defines enums for a SQLite connection: kinds of table change, flags for opening a database and
 * flags for creating a table.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace SQLite
{
    public enum NotifyTableChangedAction
    {
        Insert,
        Update,
        Delete
    }

    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4,
        NoMutex = 0x8000,
        FullMutex = 0x10000,
        SharedCache = 0x20000,
        PrivateCache = 0x40000,
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        /// <summary>
        /// This is 0x100000 | 0x200000, so the protection values are meant to be picked one at a
        /// time rather than combined.
        /// </summary>
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1,
        ImplicitIndex = 2,
        /// <summary>
        /// The value 3 is ImplicitPK | ImplicitIndex.
        /// </summary>
        AllImplicit = 3,
        AutoIncPK = 4
    }
}
