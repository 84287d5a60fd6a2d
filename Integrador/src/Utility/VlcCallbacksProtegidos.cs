/*
 * Proteger needs a provider whose MediaPlayer already exists; without one it returns silently. It
 * binds the provider's private callbacks, wraps each one, roots all four delegates and registers
 * the wrappers last. Any failure before that registration is logged and leaves the player's
 * current callbacks untouched. Calling it again for the same provider replaces the stored
 * delegates.
 */
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Vlc.DotNet.Core.Interops.Signatures;
using Vlc.DotNet.Wpf;

namespace Integrador.Utility
{
    /// <summary>
    /// Envolve os callbacks de formato e limpeza de vídeo do Vlc.DotNet.Wpf.VlcVideoSourceProvider
    /// com restauração do ponto flutuante (_fpreset) e captura de exceção.
    ///
    /// Os métodos originais do provider são obtidos por reflexão e os novos delegates são
    /// registrados com SetVideoFormatCallbacks.
    ///
    /// Os delegates ficam guardados em <see cref="callbacksAtivos"/> enquanto o provider existir,
    /// para não serem coletados enquanto o código nativo os usa.
    /// </summary>
    public static class VlcCallbacksProtegidos
    {
        /// <summary>
        /// _fpreset reinitializes the C runtime floating-point state, so each wrapped callback runs
        /// with default floating-point settings even if native code changed them.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "_fpreset")]
        private static extern void _fpreset();

        /// <summary>
        /// Keys are held weakly, so an entry keeps its delegates alive only while its provider is
        /// reachable and never prevents the provider from being collected.
        /// </summary>
        private static readonly ConditionalWeakTable<VlcVideoSourceProvider, Delegate[]> callbacksAtivos
            = new ConditionalWeakTable<VlcVideoSourceProvider, Delegate[]>();

        public static void Proteger(VlcVideoSourceProvider provider)
        {
            try
            {
                if (provider?.MediaPlayer == null)
                    return;

                // If the private method is not found, GetMethod returns null and CreateDelegate
                // throws, which the outer catch logs.
                var videoFormatOriginal = (VideoFormatCallback)Delegate.CreateDelegate(
                    typeof(VideoFormatCallback),
                    provider,
                    typeof(VlcVideoSourceProvider).GetMethod("VideoFormat",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));

                var cleanupVideoOriginal = (CleanupVideoCallback)Delegate.CreateDelegate(
                    typeof(CleanupVideoCallback),
                    provider,
                    typeof(VlcVideoSourceProvider).GetMethod("CleanupVideo",
                        System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));

                VideoFormatCallback videoFormatCallbackComProtecao = (out IntPtr opaque,
                    IntPtr chroma,
                    ref uint width,
                    ref uint height,
                    ref uint pitches,
                    ref uint lines) =>
                {
                    // The out parameter must be assigned on every path, the catch included, so a
                    // failure hands native code a null opaque pointer.
                    opaque = IntPtr.Zero;
                    try
                    {
                        _fpreset();
                        return videoFormatOriginal(out opaque, chroma, ref width, ref height, ref pitches, ref lines);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are caught here because one escaping into the native caller
                        // could not be handled on that side.
                        LogManager.Add(null, LogTipo.Falha, "Erro do VLC no VideoFormat (contornado): " + ex.Message + " ----- " + ex.StackTrace, null);
                        // For libvlc this return value is the number of picture buffers; 0 reports
                        // failure to set up the format.
                        return 0;
                    }
                };

                CleanupVideoCallback cleanupVideoCallbackComProtecao = (ref IntPtr opaque) =>
                {
                    try
                    {
                        _fpreset();
                        cleanupVideoOriginal(ref opaque);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.Falha, "Erro do VLC no CleanupVideo (contornado): " + ex.Message + " ----- " + ex.StackTrace, null);
                    }
                };

                // Mantém os delegates vivos junto ao provider, descartando a entrada anterior.
                callbacksAtivos.Remove(provider);
                // Add throws if the key is already present, which is why the Remove above must
                // come first on a repeat call.
                callbacksAtivos.Add(provider, new Delegate[] { videoFormatCallbackComProtecao, cleanupVideoCallbackComProtecao, videoFormatOriginal, cleanupVideoOriginal });

                // Registration comes after rooting, so native code never receives a delegate that
                // could be collected.
                provider.MediaPlayer.SetVideoFormatCallbacks(videoFormatCallbackComProtecao, cleanupVideoCallbackComProtecao);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Falha, "Não foi possível proteger os callbacks do VLC: " + ex.Message + " ----- " + ex.StackTrace, null);
            }
        }
    }
}
