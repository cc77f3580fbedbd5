// Stand-in for Unity: audio sources, the listener and video players as plain playback state; no sound
// or picture is produced. A video's time runs with the frames while it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name };
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        bool paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Plays only with a clip, as Unity does.</summary>
        public void Play() { isPlaying = clip != null; paused = false; }
        public void Stop() { isPlaying = false; paused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; paused = true; } }
        public void UnPause() { if (paused) { isPlaying = true; paused = false; } }

        internal override void DoOnEnable() { if (playOnAwake) Play(); }
        internal override void DoOnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; }
        /// <summary>The stand-in's own: a clip of the given length in seconds.</summary>
        public VideoClip(string name, double length) { this.name = name; this.length = length; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        double time;

        public void Prepare()
        {
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!isPrepared) Prepare();
            isPlaying = true;
        }

        public void Stop() { isPlaying = false; time = 0; }

        /// <summary>Time runs in real time; reaching the clip's length fires loopPointReached once and stops,
        /// or starts over when looping.</summary>
        internal override void DoUpdate()
        {
            if (!isPlaying) return;
            time += Time.unscaledDeltaTime;
            if (time < (clip?.length ?? 0)) return;
            if (isLooping) time = 0;
            else isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
