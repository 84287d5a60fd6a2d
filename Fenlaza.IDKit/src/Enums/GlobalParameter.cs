namespace Fenlaza.IDKit.Enums
{
	/// <summary>
	/// Engine parameters
	/// </summary>
	public enum GlobalParameter
	{
		/// <summary>
		/// Log level of the IEngine library. Value 0: no logging, value 1: error logging, values >=2: debug logging (currently the same as error logging)
		/// </summary>
		CfgLogLevel = 8,
		/// <summary>
		/// Specifies the maximal number of threads, which will be used when
		/// loading large recordsets from the database
		/// </summary>
		CfgMaxOdbcLoadingThreads = 15,
		/// <summary>
		/// This parameter should no longer be necessary since we now filter out invalid images on the server side.
		/// Specifies whether the template guard acts (TRUE) or not (FALSE)
		/// </summary>
		CfgEnableFpFalseMatchElimination = 20,
		/// <summary>
		/// Another parameter that should no loger be necessary.
		/// Specifies a threshold. All templates whose matching score does not reach
		/// this threshold are deleted by the template guard
		/// </summary>
		CfgFpFalseMatchEliminationThreshold = 21,
		/// <summary>
		/// Another parameter that should no longer be necessary.
		/// Specifies a threshold. This value is used to decide whether a template is
		/// checked or not by the template guard. If a search result does not reach
		/// this threshold it is not deletet from the result set
		/// </summary>
		CfgFpFalseMatchCheckThreshold = 22,
		/// <summary>
		/// Specifies the maximal number IEngine threads
		/// </summary>
		CfgMaxThreadCount = 25
	}
}
