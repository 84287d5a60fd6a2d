// Stand-in for the ZKTeco fingerprint reader SDK wrapper (libzkfpcsharp), which no registry serves. No USB
// reader is attached to this machine: GetDeviceCount is 0 and OpenDevice fails, so nothing is ever captured.
// The in-memory template store (AddRegTemplate, Identify, Match) compares the templates given byte by byte.
using System;
using System.Collections.Generic;

namespace libzkfpcsharp
{
    public class zkfp
    {
        public const int ZKFP_ERR_ALREADY_INIT = 1;
        public const int ZKFP_ERR_OK = 0;
        public const int ZKFP_ERR_INITLIB = -1;
        public const int ZKFP_ERR_INIT = -2;
        public const int ZKFP_ERR_NO_DEVICE = -3;
        public const int ZKFP_ERR_NOT_SUPPORT = -4;
        public const int ZKFP_ERR_INVALID_PARAM = -5;
        public const int ZKFP_ERR_OPEN = -6;
        public const int ZKFP_ERR_INVALID_HANDLE = -7;
        public const int ZKFP_ERR_CAPTURE = -8;
        public const int ZKFP_ERR_EXTRACT_FP = -9;
        public const int ZKFP_ERR_ABSORT = -10;
        public const int ZKFP_ERR_MEMORY_NOT_ENOUGH = -11;
        public const int ZKFP_ERR_BUSY = -12;
        public const int ZKFP_ERR_ADD_FINGER = -13;
        public const int ZKFP_ERR_DEL_FINGER = -14;
        public const int ZKFP_ERR_FAIL = -17;
        public const int ZKFP_ERR_CANCEL = -18;
        public const int ZKFP_ERR_VERIFY_FP = -20;
        public const int ZKFP_ERR_MERGE = -22;
        public const int ZKFP_ERR_NOT_OPENED = -23;
        public const int ZKFP_ERR_NOT_INIT = -24;
        public const int ZKFP_ERR_ALREADY_OPENED = -25;

        /// <summary>Match score at or above which Identify reports a template.</summary>
        private const int THRESHOLD = 70;

        private bool initialized;
        private readonly Dictionary<int, byte[]> registered = new Dictionary<int, byte[]>();

        public string devSn { get; private set; } = "";

        public int Initialize()
        {
            if (initialized) return ZKFP_ERR_ALREADY_INIT;
            initialized = true;
            return ZKFP_ERR_OK;
        }

        public int Finalize()
        {
            initialized = false;
            registered.Clear();
            return ZKFP_ERR_OK;
        }

        public int GetDeviceCount()
        {
            return 0;
        }

        public int OpenDevice(int index)
        {
            return initialized ? ZKFP_ERR_NO_DEVICE : ZKFP_ERR_NOT_INIT;
        }

        public int CloseDevice()
        {
            return ZKFP_ERR_NOT_OPENED;
        }

        public int GetParameters(int code, byte[] paramValue, ref int size)
        {
            return ZKFP_ERR_NOT_OPENED;
        }

        public int AcquireFingerprint(byte[] imgBuffer, byte[] template, ref int size)
        {
            return ZKFP_ERR_NOT_OPENED;
        }

        public int AddRegTemplate(int fid, byte[] template)
        {
            if (template == null || fid <= 0) return ZKFP_ERR_INVALID_PARAM;
            registered[fid] = (byte[])template.Clone();
            return ZKFP_ERR_OK;
        }

        public int DelRegTemplate(int fid)
        {
            return registered.Remove(fid) ? ZKFP_ERR_OK : ZKFP_ERR_DEL_FINGER;
        }

        /// <summary>Score 0..100: share of equal bytes over the longer template.</summary>
        public int Match(byte[] template1, byte[] template2)
        {
            if (template1 == null || template2 == null) return ZKFP_ERR_INVALID_PARAM;
            int n = Math.Max(template1.Length, template2.Length), equal = 0;
            if (n == 0) return 0;
            for (int i = 0; i < Math.Min(template1.Length, template2.Length); i++) if (template1[i] == template2[i]) equal++;
            // This scores raw bytes, not the fingerprint features that ZKTeco's matcher compares.
            // Templates of 10 and 8 bytes that agree on 7 of the first 8 give 100*7/10 = 70. A
            // null template gives ZKFP_ERR_INVALID_PARAM, -5.
            return 100 * equal / n;
        }

        public int Identify(byte[] template, ref int fid, ref int score)
        {
            fid = 0;
            score = 0;
            foreach (var entry in registered)
            {
                int s = Match(template, entry.Value);
                if (s > score) { score = s; fid = entry.Key; }
            }
            return score >= THRESHOLD ? ZKFP_ERR_OK : ZKFP_ERR_VERIFY_FP;
        }

        /// <summary>Merges three captures of one finger into a template: the bytes on which at least two agree.</summary>
        public int GenerateRegTemplate(byte[] temp1, byte[] temp2, byte[] temp3, byte[] regTemp, ref int regTempLen)
        {
            if (temp1 == null || temp2 == null || temp3 == null || regTemp == null) return ZKFP_ERR_INVALID_PARAM;
            int n = Math.Min(Math.Min(temp1.Length, temp2.Length), Math.Min(temp3.Length, regTemp.Length));
            // Where temp2 and temp3 agree this takes their byte, and otherwise temp1's, which is
            // the byte on which two of the three agree. The result is cut to the shortest of the
            // four arrays, whereas the SDK merges the captures by their features.
            for (int i = 0; i < n; i++) regTemp[i] = temp2[i] == temp3[i] ? temp2[i] : temp1[i];
            regTempLen = n;
            return ZKFP_ERR_OK;
        }

        public static int Blob2Base64String(byte[] buf, int len, ref string strBase64)
        {
            if (buf == null || len < 0 || len > buf.Length) return ZKFP_ERR_INVALID_PARAM;
            strBase64 = Convert.ToBase64String(buf, 0, len);
            return ZKFP_ERR_OK;
        }

        public static byte[] Base64String2Blob(string strBase64)
        {
            return Convert.FromBase64String(strBase64);
        }
    }

    public class zkfp2
    {
        /// <summary>Reads a little-endian int from the first four bytes.</summary>
        public static bool ByteArray2Int(byte[] buf, ref int value)
        {
            if (buf == null || buf.Length < 4) return false;
            value = BitConverter.ToInt32(buf, 0);
            return true;
        }
    }
}
