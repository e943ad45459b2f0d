namespace Jalvono.MAX.Crossfire.Data
{
	/// <summary>
	/// Flags are combined by OR, so IPC (3) has the same bits as Printer with Device; Disk is 0 and
	/// cannot be tested as a flag.
	/// </summary>
	[System.Flags]
	public enum ShareType
		: int
	{
		// Disk backed share
		Disk = 0x00000000,
		// Printer backed share
		Printer = 0x00000001,
		// Other device type share
		Device = 0x00000002,
		// Interprocess communication share
		IPC = 0x00000003,
		// This is a special share type, the low bits (_SPECIAL) yeild specific meaning
		Special = unchecked((int)0x80000000),
	}
}
