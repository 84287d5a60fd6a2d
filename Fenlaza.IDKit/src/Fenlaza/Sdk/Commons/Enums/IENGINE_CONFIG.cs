/*
 * Internal numeric identifiers for engine configuration settings, sorted by comments into
 * connection and global groups. Each value equals the public ConnectionParameter or
 * GlobalParameter member of the same name, so the numbers must stay in step with those enums.
 * Value 16 has no entry here, and 9 is unused.
 */
namespace Fenlaza.Sdk.Commons.Enums
{
    internal enum IENGINE_CONFIG
    {
        //** @name IEngine connection parameters
        //@{
        CFG_BEST_CANDIDATES_COUNT = 0,
        CFG_SIMILARITY_THRESHOLD = 1,
        /// <summary>
        /// No member of the public ConnectionParameter enum has value 2.
        /// </summary>
        CFG_SCANNER_TYPE = 2,
        CFG_RESOLUTION_DPI = 3,
        CFG_MAX_ROTATION = 4,
        CFG_STORE_IMAGES = 5,
        CFG_IDENTIFICATION_SPEED = 6,
        CFG_NETWORK_COMPRESSION = 7,
        //@}
        //** @name IEngine global parameters
        //@{
        CFG_LOG_LEVEL = 8,
        //@}

        //** @name IEngine connection parameters
        //@{
        CFG_MAX_TEMPLATE_SIZE = 10,
        CFG_JPEG2K_COMPRESSION_RATIO = 11,
        CFG_WSQ_BITRATE = 12,
        CFG_DB_IMAGE_FORMAT = 13,
        //@}
        //** @name IEngine global parameters
        //@{
        CFG_LOAD_IMAGES = 14,
        CFG_MAX_ODBC_LOADING_THREADS = 15,
        //@}
        //** @name IEngine connection parameters
        //@{
        CFG_EXTRACT_CRITICAL_POINTS = 17,
        CFG_EXTRACTOR_ALGORITHM = 18,
        CFG_IFACE_DETECT_FORCED = 19,
        //@}
        //@{
        CFG_ENABLE_FP_FALSE_MATCH_ELIMINATION = 20,
        CFG_FP_FALSE_MATCH_ELIMINATION_THRESHOLD = 21,
        CFG_FP_FALSE_MATCH_CHECK_THRESHOLD = 22,
        //@{
        CFG_IFACE_IGNORE_MULTIPLE_FACES = 23,
        //@}
        //** @name IEngine connection parameters
        //@{
        CFG_IFACE_DETECTION_MODE = 24,
        //@}
		//** @name IEngine IEngine parameters
		CFG_MAX_IENGINE_THREAD_COUNT = 25,
        //@}
        CFG_IFACE_EXTRACTION_MODE = 26
    }

}
