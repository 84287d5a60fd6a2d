// Stand-in for the AForge.NET webcam libraries (AForge.Video and AForge.Video.DirectShow), which no registry here
// serves: DirectShow capture exists only on Windows, so this machine lists no video input device and a capture
// device never delivers a frame. Only the members that the Integrador windows and controls use.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class VideoSourceErrorEventArgs : EventArgs
    {
        public VideoSourceErrorEventArgs(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public delegate void VideoSourceErrorEventHandler(object sender, VideoSourceErrorEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString, string name)
        {
            MonikerString = monikerString;
            Name = name;
        }

        public string Name { get; }
        public string MonikerString { get; }
    }

    /// <summary>The devices of a DirectShow category: none on this machine.</summary>
    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
        }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
        public int AverageFrameRate { get; set; }
    }

    /// <summary>A capture device: with no camera behind it, Start reports a video source error.</summary>
    public class VideoCaptureDevice
    {
        public VideoCaptureDevice()
        {
        }

        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
        }

        public string Source { get; set; }
        public VideoCapabilities[] VideoCapabilities { get; } = new VideoCapabilities[0];
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning { get; private set; }

        public event NewFrameEventHandler NewFrame;
        public event VideoSourceErrorEventHandler VideoSourceError;

        public void Start()
        {
            VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs("no video input device: " + Source));
        }

        public void SignalToStop()
        {
            IsRunning = false;
        }

        public void WaitForStop()
        {
        }

        public void Stop()
        {
            IsRunning = false;
        }
    }
}
