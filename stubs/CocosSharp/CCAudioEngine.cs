// Stand-in for CocosSharp's CCAudioEngine: plays nothing; it keeps the music and effect state and
// writes one line to the console for each file it starts, stops, pauses or resumes.

using System;

namespace CocosSharp
{
    public class CCAudioEngine
    {
        int lastEffectId;
        string music;
        bool musicPaused;

        public static CCAudioEngine SharedEngine { get; } = new CCAudioEngine();

        public float BackgroundMusicVolume { get; set; } = 1;

        public float EffectsVolume { get; set; } = 1;

        public bool BackgroundMusicPlaying => music != null && !musicPaused;

        public void PlayBackgroundMusic(string filename, bool loop = false)
        {
            music = filename;
            musicPaused = false;
            Console.WriteLine("audio: play music " + filename + (loop ? " loop" : ""));
        }

        public void PauseBackgroundMusic()
        {
            if (music == null || musicPaused)
                return;
            musicPaused = true;
            Console.WriteLine("audio: pause music " + music);
        }

        public void ResumeBackgroundMusic()
        {
            if (music == null || !musicPaused)
                return;
            musicPaused = false;
            Console.WriteLine("audio: resume music " + music);
        }

        /// <summary>
        /// releaseData is ignored because this stub loads no sound; CocosSharp frees the loaded
        /// music when it is true.
        /// </summary>
        public void StopBackgroundMusic(bool releaseData = false)
        {
            if (music == null)
                return;
            Console.WriteLine("audio: stop music " + music);
            music = null;
            musicPaused = false;
        }

        public int PlayEffect(string filename, bool loop = false)
        {
            Console.WriteLine("audio: effect " + filename + (loop ? " loop" : ""));
            return ++lastEffectId;
        }
    }
}
