// Stand-in for the Unity engine's audio: clips have a name and a length, sources keep clip, volume and loop
// and play by the game clock (a clip that does not loop stops after its length). Nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public readonly float length;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        float startedAt = -1;
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get { return startedAt >= 0 && clip != null && (loop || Time.time < startedAt + clip.length); } }
        public void Play() { startedAt = Time.time; }
        public void Stop() { startedAt = -1; }
    }
}
