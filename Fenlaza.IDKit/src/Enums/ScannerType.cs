namespace Fenlaza.IDKit.Enums
{
	/// <summary>
	/// Defines scanner type used in capturing a fingerprint
	/// </summary>
	public enum ScannerType
	{
		/// <summary>
		/// General fingerprint scanner type
		/// </summary>
		General = 0,
		/// <summary>
		/// Rolled fingerprint scanner type
		/// </summary>
		Rolled = 6
	}
}
