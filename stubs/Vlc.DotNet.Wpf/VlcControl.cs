// Stand-in for the VLC video player control (Vlc.DotNet.Wpf), which no registry here serves: a plain control with
// the members that the Integrador windows use; it plays nothing.
using System;
using System.IO;
using System.Windows.Controls;
using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Interops.Signatures;

namespace Vlc.DotNet.Wpf
{
    public class VlcControl : UserControl
    {
        public VlcVideoSourceProvider SourceProvider { get; private set; } = new VlcVideoSourceProvider();
    }

    /// <summary>Makes the player for a VlcControl; with no libvlc here the player only reports errors.</summary>
    public class VlcVideoSourceProvider : IDisposable
    {
        public VlcMediaPlayer MediaPlayer { get; private set; }

        public void CreatePlayer(DirectoryInfo vlcLibDirectory, params string[] options)
        {
            MediaPlayer = new VlcMediaPlayer(vlcLibDirectory);
            MediaPlayer.SetVideoFormatCallbacks(VideoFormat, CleanupVideo);
        }

        private uint VideoFormat(out IntPtr opaque, IntPtr chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines)
        {
            opaque = IntPtr.Zero;
            return 0;
        }

        private void CleanupVideo(ref IntPtr opaque)
        {
        }

        public void Dispose()
        {
            MediaPlayer = null;
        }
    }
}
