namespace Fenlaza.IDKit.Enums
{
	/// <summary>
	/// Access type enum 
	/// </summary>
	public enum AccessMode
	{
		/// <summary>
		/// Read only mode
		/// </summary>
		ACCESS_MODE_READ_ONLY,
		/// <summary>
		/// Read (and write) mode
		/// </summary>
		ACCESS_MODE_READ_WRITE,
		/// <summary>
		/// Unknown access mode
		/// </summary>
		ACCESS_MODE_UNKNOWN,
	}
}
