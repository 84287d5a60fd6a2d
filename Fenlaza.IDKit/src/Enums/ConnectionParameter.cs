namespace Fenlaza.IDKit.Enums
{
	/// <summary>
	/// Engine parameters (connection-dependent)
	/// </summary>
	public enum ConnectionParameter
	{
		/// <summary>
		/// The maximum number of candidates, to be returned by cIDKitSearch (including all duplicates)
		/// </summary>
		CfgBestCandidatesCount = 0,
		/// <summary>
		/// Value in the range 0..100, default is 36. Lower threshold means better
		/// False Match Rate (FMR), but worse False Non-Match Rate (FNMR). Higher
		/// threshold means better (lower) FNMR, but worse FMR.
		/// </summary>
		CfgSimilarityThreshold = 1,
		/// <summary>
		/// Sensor dpi. Supported values are 500dpi, 512dpi, 690dpi, 1000dpi, 1024dpi
		/// </summary>
		CfgResolutionDpi = 3,
		/// <summary>
		/// Maximum range of rotation (in point distances) between first and second fingerprint during matching. Default value is 45
		/// </summary>
		CfgMaxRotation = 4,
		/// <summary>
		/// Specifies whether to store fingerprint images and templates (TRUE) or templates only (FALSE)
		/// </summary>
		CfgStoreImages = 5,
		/// <summary>
		/// Identification speed of the IEngine (only parameter value 0 is valid). Value 0: look for as many corresponding points as possible. Value 1: stop identification if enough corresponding points are found
		/// </summary>
		CfgIdentificationSpeed = 6,
		/// <summary>
		/// Compression algorithm used for transfer of fingerprint images between server
		/// and client. Supported values: IENGINE_NETWORK_COMPRESSION_NONE for
		/// uncompressed images, IENGINE_NETWORK_COMPRESSION_PNG
		/// </summary>
		CfgNetworkCompression = 7,
		/// <summary>
		/// Specifies the maximum size of the returned template. Supported values: 4k-16k
		/// </summary>
		CfgMaxTemplateSize = 10,
		/// <summary>
		/// Compression algorithm used for stored fingerprint images inside a database: IENGINE_JPEG2K_COMPRESSION_LOSSLESS for lossless compression; IENGINE_JPEG2K_COMPRESSION_50_1 for 50:1 compression (lossy); IENGINE_JPEG2K_COMPRESSION_75_1 for 75:1 compression (lossy)
		/// </summary>
		CfgJpeg2KCompressionRatio = 11,
		/// <summary>
		/// Specifies the output bitrate for WSQ format encoding
		/// </summary>
		CfgWsqBitrate = 12,
		/// <summary>
		/// Specifies the type of compression used for storing images in the database (raw uncompressed or JPEG2000 compressed, see Default ID@DQ Db source)
		/// </summary>
		CfgDbImageFormat = 13,
		/// <summary>
		/// Specifies whether the images are to be loaded from the database during
		/// identification (TRUE) or not (FALSE). Set to FALSE if your application does not
		/// require access to images for better performance. If you change this
		/// parameter from TRUE to FALSE you must disconnect and re-connect to update
		/// the database information
		/// </summary>
		CfgLoadImages = 14,
		/// <summary>
		/// Specifies the version of the ICS template.
		/// </summary>
		CfgIcsTemplateVersion = 16,
		/// <summary>
		/// Specifies whether critical points are to be extracted when templates are extracted. Extraction of critical point will require more time during the
		/// extraction phase.
		/// </summary>
		CfgExtractCriticalPoints = 17,
		/// <summary>
		/// Specifies the algorithm speed for the extraction.
		/// </summary>
		CfgExtractorAlgorithm = 18,
		/// <summary>
		/// Specifies whether to skip face detect and return a template with whole image(true). Disabled by default.
		/// Calling detect faces with forced detection will anyway return faces.
		/// </summary>
		CfgIFaceDetectForced = 19,
		/// <summary>
		/// Specifies whether to ignore templates with multiple faces. Disabled by default.
		/// </summary>
		CfgIfaceIgnoreMultipleFaces = 23,
		/// <summary>
        /// Specifies detection mode for face extraction. Default value is 0.
        /// </summary>
        CfgIfaceDetectionMode = 24,
		CfgIfaceExtractionMode = 26
	}
}
