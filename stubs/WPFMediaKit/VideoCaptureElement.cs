// STAND-IN for WPFMediaKit's DirectShow video capture (a camera device), which can't be had: no camera
// is attached, so the list of video inputs is empty and a capture element never has video.
using System.Windows;

namespace WPFMediaKit.DirectShow.Controls
{
    public static class MultimediaUtil
    {
        /// <summary>The names of the attached video input devices: none.</summary>
        public static string[] VideoInputNames
        {
            get { return new string[0]; }
        }
    }

    /// <summary>Shows the picture of the capture device named by VideoCaptureSource.</summary>
    public class VideoCaptureElement : FrameworkElement
    {
        /// <summary>A name from MultimediaUtil.VideoInputNames.</summary>
        public string VideoCaptureSource { get; set; }

        public bool HasVideo
        {
            get { return false; }
        }
    }
}
