// Stand-in for the Control iD iDBio USB fingerprint reader SDK (namespace ControliD), which no registry serves.
// No reader is attached to this machine: Init reports ERROR_NO_DEVICE and a capture returns the same code.
// Template matching compares the two templates given, byte by byte (score 0..20000).
using System;

namespace ControliD
{
    public enum RetCode
    {
        ERROR_UNKNOWN = -1,
        ERROR_NO_DEVICE = -2,
        ERROR_NULL_ARGUMENT = -3,
        ERROR_INVALID_ARGUMENT = -4,
        ERROR_CAPTURE = -5,
        ERROR_CAPTURE_TIMEOUT = -6,
        ERROR_NOT_INITIALIZED = -10,
        SUCCESS = 0,
        OK = SUCCESS,
        RC_OK = SUCCESS,
        WARNING_ALREADY_INIT = 1,
    }

    public enum ConfigParam
    {
        MIN_VAR = 1,
        SIMILIARITY_THRESHOLD = 2,
        BUZZER_ON = 3,
        TEMPLATE_FORMAT = 4,
        ROTATION = 5,
        CFG_SENSOR_MODEL = 6,
        CFG_CAPTURE_PRECISION_TYPE = 7,
    }

    public class CIDBio
    {
        private static bool initialized;
        private readonly System.Collections.Generic.Dictionary<ConfigParam, string> parameters = new System.Collections.Generic.Dictionary<ConfigParam, string>();

        /// <summary>Looks for a reader: none is attached here.</summary>
        public static RetCode Init()
        {
            initialized = false;
            return RetCode.ERROR_NO_DEVICE;
        }

        public static RetCode Terminate()
        {
            initialized = false;
            return RetCode.SUCCESS;
        }

        public static string GetErrorMessage(RetCode code)
        {
            switch (code)
            {
                case RetCode.SUCCESS: return "Success";
                case RetCode.WARNING_ALREADY_INIT: return "Already initialized";
                case RetCode.ERROR_NO_DEVICE: return "No iDBio reader found";
                case RetCode.ERROR_NOT_INITIALIZED: return "Reader not initialized";
                case RetCode.ERROR_NULL_ARGUMENT: return "Null argument";
                case RetCode.ERROR_INVALID_ARGUMENT: return "Invalid argument";
                case RetCode.ERROR_CAPTURE: return "Capture failed";
                case RetCode.ERROR_CAPTURE_TIMEOUT: return "Capture timeout";
                default: return "Unknown error";
            }
        }

        public RetCode SetParameter(ConfigParam param, string value)
        {
            if (value == null) return RetCode.ERROR_NULL_ARGUMENT;
            // Values are only stored. Nothing in this stub reads them, so a similarity threshold
            // or any other setting changes no capture or match result.
            parameters[param] = value;
            return RetCode.SUCCESS;
        }

        public RetCode CaptureImageAndTemplate(out string template, out byte[] imageBuf, out uint width, out uint height, out int quality)
        {
            template = null;
            imageBuf = null;
            width = height = 0;
            quality = 0;
            return initialized ? RetCode.ERROR_CAPTURE : RetCode.ERROR_NO_DEVICE;
        }

        public RetCode CancelCapture()
        {
            return RetCode.SUCCESS;
        }

        /// <summary>Compares two base64 templates; score = share of equal bytes over the longer one, times 20000.</summary>
        public RetCode MatchTemplates(string template1, string template2, out int score)
        {
            score = 0;
            if (template1 == null || template2 == null) return RetCode.ERROR_NULL_ARGUMENT;
            byte[] a, b;
            try
            {
                a = Convert.FromBase64String(template1);
                b = Convert.FromBase64String(template2);
            }
            catch (FormatException)
            {
                return RetCode.ERROR_INVALID_ARGUMENT;
            }
            int n = Math.Max(a.Length, b.Length), equal = 0;
            if (n == 0) return RetCode.ERROR_INVALID_ARGUMENT;
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++) if (a[i] == b[i]) equal++;
            // Unlike the SDK's fingerprint matching, this score is plain byte agreement: templates
            // that decode to 4 and 5 bytes with 3 equal positions give 20000 * 3 / 5 = 12000. The
            // long multiply keeps large templates from overflowing int.
            score = (int)(20000L * equal / n);
            return RetCode.SUCCESS;
        }
    }
}
