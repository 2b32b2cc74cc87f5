// Stand-in for UnityEngine.Audio (AudioMixer, AudioMixerSnapshot). The sound device is not
// rebuilt: a mixer keeps the snapshot weights last asked for and mixes nothing.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
    }

    public class AudioMixer : Object
    {
        AudioMixerSnapshot[] snapshots = new AudioMixerSnapshot[0];
        float[] weights = new float[0];

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            this.snapshots = (AudioMixerSnapshot[])snapshots.Clone();
            this.weights = (float[])weights.Clone();
        }
    }
}
