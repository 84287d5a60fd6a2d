// Stand-in for the Virdi/UNIONCOMM UCBioBSP .NET SDK (UNIONCOMM.SDK.UCBioBSP), which no registry serves. Only
// the smart-card reader part that the Virdi FOH02SC controllers use: no reader is attached here, so RF power-on
// fails with DEVICE_NOT_OPENED and no serial is read.
using System;

namespace UNIONCOMM.SDK.UCBioBSP
{
    public class UCBioAPI
    {
        public static class Error
        {
            public const uint NO_ERROR = 0;
            public const uint DEVICE_NOT_OPENED = 0x0104;
            public const uint INVALID_POINTER = 0x0003;
        }

        public class Export
        {
            private readonly UCBioAPI api;

            public Export(UCBioAPI api)
            {
                this.api = api;
            }
        }

        public class SmartCard
        {
            public enum LED_MODE
            {
                OFF = 0,
                RED_ON = 1,
                GREEN_ON = 2,
                BLUE_ON = 3,
            }

            private readonly UCBioAPI api;
            private bool powered;

            public SmartCard(UCBioAPI api)
            {
                this.api = api;
            }

            public uint RFPowerOn()
            {
                powered = false;
                return Error.DEVICE_NOT_OPENED;
            }

            public uint RFPowerOff()
            {
                powered = false;
                return Error.NO_ERROR;
            }

            public uint ReadSerial(out byte[] serial, LED_MODE ledMode)
            {
                serial = new byte[0];
                return powered ? Error.NO_ERROR : Error.DEVICE_NOT_OPENED;
            }
        }
    }
}
