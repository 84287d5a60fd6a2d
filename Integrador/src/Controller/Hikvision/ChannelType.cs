/*
 * Enumerates three channel kinds, numbered implicitly from 0 (ZERO) to 2 (IP).
 */
namespace Integrador.Controller.Hikvision
{
    public enum ChannelType
    {
        ZERO,
        SIMULATION,
        IP,
    }
}
