/*
 * Bit flags for opening an SQLite connection, combined with bitwise OR.
 */
using System;

namespace SQLite4Unity3d {

	[Flags]
	public enum SQLiteOpenFlags {
		ReadOnly = 0x00000001,
		ReadWrite = 0x00000002,
		Create = 0x00000004,
		NoMutex = 0x00008000,	
		FullMutex = 0x00010000,
		SharedCache = 0x00020000,
		PrivateCache = 0x00040000,
		/// <summary>
		/// Protection values share bits: Complete | CompleteUnlessOpen gives 0x300000, equal to
		/// UntilFirstUserAuthentication.
		/// </summary>
		ProtectionComplete = 0x00100000,
		ProtectionCompleteUnlessOpen = 0x00200000,
		ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
		ProtectionNone = 0x00400000
	}
}
