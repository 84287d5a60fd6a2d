// Stand-in for the Virdi UCBioBSP COM library (UCBioBSPCOMLib), which only exists on Windows as a COM server.
// Only the types that the interop interfaces in Integrador/src/UCBioBSPCOMLib do not already hold: the UCBioBSP object
// and the fast-search and matching interfaces. No fingerprint reader is attached here: the device, extraction and
// data objects are absent (null) and ErrorCode reports "device not opened".
namespace UCBioBSPCOMLib
{
    public interface IFastSearch
    {
    }

    public interface IMatching
    {
    }

    public class UCBioBSP
    {
        public const int DEVICE_NOT_OPENED = 0x0104;

        public int ErrorCode { get; private set; } = DEVICE_NOT_OPENED;
        public string ErrorDescription => ErrorCode == 0 ? "" : "Fingerprint device not opened";
        public int MaxFingersForEnroll { get; set; } = 10;

        public object FPData => null;
        public object Device => null;
        public object Extraction => null;
        public object FastSearch => null;
        public object Matching => null;

        public void SetSkinResource(string path)
        {
            ErrorCode = DEVICE_NOT_OPENED;
        }
    }
}
