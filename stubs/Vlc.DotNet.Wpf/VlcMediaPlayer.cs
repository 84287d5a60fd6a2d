// Stand-in for the VLC player core (Vlc.DotNet.Core, Vlc.DotNet.Core.Interops), which no registry here serves:
// without libvlc a player plays nothing; Play reports an error, as libvlc does for a stream it cannot open.
using System;
using System.IO;
using Vlc.DotNet.Core.Interops.Signatures;

namespace Vlc.DotNet.Core.Interops.Signatures
{
    public delegate uint VideoFormatCallback(out IntPtr opaque, IntPtr chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines);

    public delegate void CleanupVideoCallback(ref IntPtr opaque);
}

namespace Vlc.DotNet.Core
{
    public class VlcMediaPlayerVideoOutChangedEventArgs : EventArgs
    {
        public VlcMediaPlayerVideoOutChangedEventArgs(int newCount)
        {
            NewCount = newCount;
        }

        public int NewCount { get; }
    }

    public class VlcMediaPlayerEncounteredErrorEventArgs : EventArgs
    {
    }

    public class VlcMediaPlayer
    {
        private VideoFormatCallback videoFormat;
        private CleanupVideoCallback cleanupVideo;

        public VlcMediaPlayer(DirectoryInfo vlcLibDirectory)
        {
            VlcLibDirectory = vlcLibDirectory;
        }

        public DirectoryInfo VlcLibDirectory { get; }

        public event EventHandler<VlcMediaPlayerVideoOutChangedEventArgs> VideoOutChanged;
        public event EventHandler<VlcMediaPlayerEncounteredErrorEventArgs> EncounteredError;

        public void SetVideoFormatCallbacks(VideoFormatCallback videoFormat, CleanupVideoCallback cleanup)
        {
            this.videoFormat = videoFormat;
            this.cleanupVideo = cleanup;
        }

        public void Play(string mrl, params string[] options)
        {
            // For every mrl this raises EncounteredError synchronously inside Play and never
            // raises VideoOutChanged, whereas Vlc.DotNet hands the media to libvlc to open and
            // play.
            EncounteredError?.Invoke(this, new VlcMediaPlayerEncounteredErrorEventArgs());
        }

        public bool IsPlaying()
        {
            return false;
        }

        public void Stop()
        {
        }

        public bool TakeSnapshot(FileInfo file)
        {
            return false;
        }
    }
}
