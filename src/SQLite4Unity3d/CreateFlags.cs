using System;

namespace SQLite4Unity3d {

	[Flags]
	public enum CreateFlags {
		None = 0x000,
		ImplicitPK = 0x001,      // create a primary key for field id
		ImplicitIndex = 0x002,   // create an index for fields ending in _id 
		/// <summary>
		/// 0x003 is ImplicitPK | ImplicitIndex (1 | 2).
		/// </summary>
		AllImplicit = 0x003,     // do both above
		AutoIncPK = 0x004        // force autoincrement pk
	}
}
