/*
 * Two proxy protocol options: PRIVATE is 0 and RTSP is 1.
 */
namespace Integrador.Controller.Hikvision
{
    public enum ProxyProtocolType
    {
        PRIVATE,
        RTSP
    }
}
