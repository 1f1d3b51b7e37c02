// Stand-in for Unity's audio API: only what the game's scripts call. There is no sound device
// here, so a clip played is printed as `sound NAME`.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        int channels;
        float[] data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, channels = channels, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            System.Array.Copy(data, 0, this.data, offsetSamples * channels, System.Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) Engine.Out.WriteLine("sound " + clip.name);
        }
    }
}
