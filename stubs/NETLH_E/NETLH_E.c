/* Stand-in for the Intelbras CM3410 fingerprint module library "NETLH_E" that Cm3410 (through Cm3410Util and
 * IntelbrasCM3410Controller) P/Invokes (the vendor's native DLL is not available here). A plain stand-in: no
 * module is attached, so every call returns 0 (failure; the module's success is 1), captures nothing and
 * leaves the device's error flag, score and buffers as the caller set them, since no device answered.
 * Written from its callers: the functions they import, with their signatures. */

#define API __attribute__((visibility("default")))

API int ConfigCommParameterUDisk(unsigned int deviceAddress, unsigned int password) { return 0; }
API int CmdGetRedressImage(unsigned char detectDn, unsigned short *errorFlag) { return 0; }
API int CmdUpLoadRedressImage(unsigned char *imageBuffer) { return 0; }
API int CmdDeviceReset(unsigned short *errorFlag) { return 0; }
API int CmdGenChar(unsigned int bufferNumber, unsigned short *errorFlag) { return 0; }
API int CmdMergeChar(unsigned short *score, unsigned short *errorFlag) { return 0; }
API int CmdGetChar_xAlg(unsigned int bufferNumber, unsigned char *templateBuffer, unsigned short *errorFlag) { return 0; }
