// Stand-in for the Unity engine's VideoPlayer: a video at any URL prepares in the next frame and plays for
// two seconds of game time, then reaches its end (loopPointReached). Nothing is decoded or drawn.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public const float Length = 2f;
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        bool preparing, registered;
        float playedAt = -1;
        public bool playOnAwake { get; set; } = true;
        public string url { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get { return playedAt >= 0; } }
        public void Prepare()
        {
            isPrepared = false; preparing = !string.IsNullOrEmpty(url);
            if (!registered) { registered = true; Engine.BusyChecks.Add(() => this && preparing); }
        }
        public void Play() { if (isPrepared) playedAt = Time.time; }
        public void Stop() { playedAt = -1; preparing = false; isPrepared = false; }
        void Update()
        {
            if (preparing) { preparing = false; isPrepared = true; }
            else if (isPlaying && Time.time >= playedAt + Length - 1e-4f) { playedAt = -1; loopPointReached?.Invoke(this); }
        }
    }
}
