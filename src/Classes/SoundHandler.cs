using System;
using System.IO;
using System.Windows.Media;

namespace RenroLor.Classes
{
    /// <summary>
    /// Plays music.mp3 from beside the exe over and over, when that file is there.
    /// </summary>
    public class SoundHandler
    {
        private readonly MediaPlayer player = new MediaPlayer();
        private readonly bool hasMusic;
        private bool playing;

        public SoundHandler()
        {
            string music = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "music.mp3");
            hasMusic = File.Exists(music);
            if (hasMusic)
                player.Open(new Uri(music));
            player.MediaEnded += (sender, e) => player.Position = TimeSpan.Zero;
        }

        public double Volume
        {
            get { return player.Volume; }
            set { player.Volume = value; }
        }

        public bool IsPlaying { get { return playing; } }

        /// <summary>
        /// While muted, the music is not started.
        /// </summary>
        public bool Muted { get; set; }

        public void PlayOrPause()
        {
            if (playing)
                player.Pause();
            else if (!Muted && hasMusic)
                player.Play();
            playing = !playing && !Muted && hasMusic;
        }
    }
}
