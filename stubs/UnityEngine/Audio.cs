// Stands in for the engine's audio API (Unity 4): AudioClip, AudioSource.
// Headless: nothing is heard; a source keeps its clip, volume and whether it plays.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }   // settable here, for placeholder clips (the engine's is read-only)
        public int frequency { get; set; } = 44100;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get; set; }
        // From Play (with a clip) until Stop or Pause: the end of a clip is not timed.
        public bool isPlaying { get; private set; }

        // Not engine API: what PlayOneShot was last asked, for tests.
        public AudioClip lastOneShotClip { get; private set; }
        public float lastOneShotVolume { get; private set; }
        public int oneShotCount { get; private set; }

        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; time = 0f; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { lastOneShotClip = clip; lastOneShotVolume = volumeScale; oneShotCount++; }
    }
}
