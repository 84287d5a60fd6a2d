/*
 * Puts result codes 0 to 6 and larger constants in one internal enum, so casting an int yields
 * whichever member shares it; for example, 256 gives FP_IMAGE_WIDTH.
 */
namespace Integrador.Controller.Hikvision
{
    internal enum FPutilsStatus
    {
        FP_SUCCESS = 0,
        FP_CONNECTION_ERR = 1,
        FP_TIMEOUT = 2,
        FP_ENROLL_FAIL = 3,
        FP_PARAM_ERR = 4,
        FP_EXTRACT_FAIL = 5,
        FP_MATCH_FAIL = 6,
        FP_FTP_MAX = 0x200,
        FP_IMAGE_WIDTH = 256,
        FP_IMAGE_HEIGHT = 360,
        FP_BMP_HEADER = 1078,
    }
}
