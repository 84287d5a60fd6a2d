/*
 * Binds native functions in the NETLH_E library through P/Invoke and exposes them only inside this
 * assembly. Each function returns an int, and five of the seven also write a device status into a
 * ushort errorFlag that the caller passes by reference. The DllImport paths begin with a
 * backslash, so on Windows they resolve from the root of the current drive rather than from the
 * application folder.
 */
namespace Integrador.Controller.Intelbras
{
    using System.Runtime.InteropServices;

    internal static class Cm3410
    {
        private const string DllPath = @"\Lib\Intelbras\NETLH_E.dll";
        #region Parametro de Comunicação

        /// <summary>
        /// SetLastError is set only on this import, so Marshal.GetLastWin32Error gives a meaningful
        /// value only right after this call.
        /// </summary>
        [DllImport(@"\Lib\Intelbras\NETLH_E.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int ConfigCommParameterUDisk(
         uint deviceAddress, uint password);

        #endregion

        #region Comandos Fingerprint

        [DllImport(@"\Lib\Intelbras\NETLH_E.dll", CharSet = CharSet.Auto)]
        internal static extern int CmdGetRedressImage(byte detectDn, ref ushort errorFlag);

        /// <summary>
        /// With [Out], native code writes into the array the caller supplies and that array is
        /// marshaled back after the call; the array cannot be resized, so the caller must size it
        /// before calling.
        /// </summary>
        [DllImport(@"\Lib\Intelbras\NETLH_E.dll", CharSet = CharSet.Auto)]
        internal static extern int CmdUpLoadRedressImage([Out]byte[] imageBuffer);

        [DllImport(@"\Lib\Intelbras\NETLH_E.dll", CharSet = CharSet.Auto)]
       internal static extern int CmdDeviceReset(ref ushort errorFlag);

        [DllImport(@"\Lib\Intelbras\NETLH_E.dll", CharSet = CharSet.Auto)]
       internal static extern int CmdGenChar(uint bufferNumber, ref ushort errorFlag);

        [DllImport(@"\Lib\Intelbras\NETLH_E.dll", CharSet = CharSet.Auto)]
       internal static extern int CmdMergeChar(ref ushort score, ref ushort errorFlag);

        [DllImport(@"\Lib\Intelbras\NETLH_E.dll", CharSet = CharSet.Auto)]
       internal static extern int CmdGetChar_xAlg(uint bufferNumber,[Out]byte[] templateBuffer, ref ushort errorFlag);

        #endregion
    }
}
