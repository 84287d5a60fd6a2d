// Stand-in for WebEye's StreamPlayerControl (a WinForms RTSP/HTTP stream player built on native FFmpeg), which no
// registry serves. The player is a plain control: StartPlay records the stream address, but no stream decoder is
// here, so it never starts playing and GetCurrentFrame has no frame to give (null).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WebEye.Controls.WinForms.StreamPlayerControl
{
    public class StreamPlayerControl : UserControl
    {
        public Uri Uri { get; private set; }

        public bool IsPlaying { get; private set; }

        public void StartPlay(Uri uri)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
            IsPlaying = false;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public Bitmap GetCurrentFrame()
        {
            return null;
        }
    }
}
