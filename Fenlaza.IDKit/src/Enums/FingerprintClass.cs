namespace Fenlaza.IDKit.Enums
{
	/// <summary>
	/// Enum containing possible classes of fingerprint
	/// </summary>
	public enum FingerprintClass : byte
	{
		/// <summary>
		/// Unknown fingerprint type
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// 'Left-opening loop' fingerprint type
		/// </summary>
		LeftLoop = 1,
		/// <summary>
		/// 'Right-opening loop' fingerprint type
		/// </summary>
		RightLoop = 2,
		/// <summary>
		/// 'Arch' fingerprint type
		/// </summary>
		Arch = 3,
		/// <summary>
		/// 'Whorl' fingerprint type
		/// </summary>
		Whorl = 4
	}
}
