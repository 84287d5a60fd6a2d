/*
 * Enumerates eight device kinds numbered implicitly 0 to 7 in declared order, so reordering
 * members changes any stored numeric values.
 */
namespace Integrador.Controller.Hikvision
{
    public enum DeviceType
    {
        IPCamera,
        IPDome,
        DVR,
        HybirdNVR,
        NVR,
        DVS,
        IPZoom,
        CVR,
    }
}
