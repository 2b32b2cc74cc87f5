// Stand-in for UnityEngine.Video.VideoPlayer. No video is decoded: a played video lasts
// VideoPlayer.videoLength seconds of real time (0 unless a caller sets it), then it ends:
// isPlaying turns false and loopPointReached fires, so the code waiting on it moves on.
using UnityEngine;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>How long every video lasts here, in seconds.</summary>
        public static float videoLength { get; set; }

        float endsAt = -1f;

        public event EventHandler loopPointReached;

        public string url { get; set; }
        public float targetCameraAlpha { get; set; } = 1f;
        public bool isPlaying => endsAt >= 0f;

        public void Play()
        {
            if (endsAt >= 0f)
                return;
            endsAt = Time.realtimeSinceStartup + videoLength;
            Engine.FrameUpdated += Tick;
        }

        void Tick()
        {
            if (destroyed)
            {
                Engine.FrameUpdated -= Tick;
                return;
            }
            if (Time.realtimeSinceStartup < endsAt)
                return;
            Engine.FrameUpdated -= Tick;
            endsAt = -1f;
            loopPointReached?.Invoke(this);
        }
    }
}
