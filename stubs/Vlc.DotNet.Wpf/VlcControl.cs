// STAND-IN for Vlc.DotNet's WPF control over libvlc (a renderer), which can't be had. It takes the
// medias and the play, pause and stop calls, but renders nothing: its video picture stays empty, its
// state stays None and it raises no event.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Medias;
using Vlc.DotNet.Core.Interops.Signatures.LibVlc.Media;

namespace Vlc.DotNet.Wpf
{
    public class VlcControl : FrameworkElement
    {
        private readonly List<MediaBase> medias = new List<MediaBase>();
        private readonly VlcAudioProperties audioProperties = new VlcAudioProperties();

        /// <summary>The current video picture, bound to an Image by name: none.</summary>
        public ImageSource VideoSource
        {
            get { return null; }
        }

        /// <summary>Raised when a media has played to its end or failed.</summary>
        public event VlcEventHandler<VlcControl, EventArgs> EndReached;

        public States State { get; private set; }

        public VlcAudioProperties AudioProperties
        {
            get { return audioProperties; }
        }

        /// <summary>The play position in the current media.</summary>
        public TimeSpan Time { get; set; }

        /// <summary>The play position as a part of the duration, 0 to 1.</summary>
        public float Position { get; set; }

        public TimeSpan Duration
        {
            get { return TimeSpan.Zero; }
        }

        public List<MediaBase> Medias
        {
            get { return medias; }
        }

        public bool IsPaused { get; private set; }

        /// <summary>Adds a media and plays it.</summary>
        public void Play(MediaBase media)
        {
            medias.Add(media);
            Play();
        }

        public void Play()
        {
            IsPaused = false;
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Stop()
        {
            IsPaused = false;
        }
    }

    public class VlcAudioProperties
    {
        public int Volume { get; set; }
    }
}
