/* Stand-in for the Intelbras access controller library "plcommpro" that IntelbrasControladoraController
 * P/Invokes (the vendor's native DLL is not available here). A plain stand-in: no controller is attached, so
 * Connect gives no handle and every call on a handle fails. Written from its callers: the functions they
 * import, with their signatures. Return codes: Connect NULL, the other calls -1; PullLastError gives the code
 * of the last failure, -1 (no device answered). */
#include <stddef.h>

#define API __attribute__((visibility("default")))

static int ultimoErro = 0;

static int falha(void) { ultimoErro = -1; return -1; }

API void *Connect(const char *parameters) { falha(); return NULL; }
API int PullLastError(void) { return ultimoErro; }
API void Disconnect(void *h) { }
API int SetDeviceData(void *h, const char *tablename, const char *data, const char *options) { return falha(); }
API int DeleteDeviceData(void *h, const char *tablename, const char *data, const char *options) { return falha(); }
API int GetDeviceData(void *h, unsigned char *buffer, int buffersize, const char *tablename, const char *filename, const char *filter, const char *options) { return falha(); }
API int GetDeviceDataCount(void *h, const char *tablename, const char *filter, const char *options) { return falha(); }
API int GetRTLog(void *h, unsigned char *buffer, int buffersize) { return falha(); }
API int ControlDevice(void *h, int operationid, int param1, int param2, int param3, int param4, const char *options) { return falha(); }
API int GetDeviceParam(void *h, unsigned char *buffer, int buffersize, const char *itemvalues) { return falha(); }
API int SetDeviceParam(void *h, const char *itemvalues) { return falha(); }
