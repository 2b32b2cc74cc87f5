/*
 * Checks that an AudioLoopStack given two loop prefabs plays one child copy of each at its own
 * origin. Once it is raised to level 1, the stack blends the first loop down to silence and the
 * second up to full volume.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AudioLoopStackTests : EngineTest
{
    static AudioSource Prefab(string name)
    {
        var prefab = Make<AudioSource>(name);
        prefab.clip = new AudioClip { length = 2f };
        prefab.transform.localPosition = new Vector3(5f, 5f, 0f);
        return prefab;
    }

    [Fact]
    public void StackPlaysChildCopiesOfItsLoopsAndBlendsToTheLevel()
    {
        var go = new GameObject("stack");
        // The object stays inactive while the prefab list is set, so the stack wakes and makes its
        // copies only once its loops are in place.
        go.SetActive(false);
        var stack = go.AddComponent<AudioLoopStack>();
        stack.Set("sourcePrefabs", new List<AudioSource> { Prefab("low"), Prefab("high") });
        go.SetActive(true);

        var loops = go.GetComponentsInChildren<AudioSource>();
        Assert.Equal(2, loops.Length);
        Assert.All(loops, l => Assert.Equal(go.transform, l.transform.parent));
        Assert.All(loops, l => Assert.Equal(Vector3.zero, l.transform.localPosition));

        stack.SetStackLevel(1f);
        // Sixty frames of 0.02 s give 1.2 s for both volumes to settle at the new level.
        Engine.RunFrames(60, 0.02f);

        Assert.All(loops, l => Assert.True(l.isPlaying));
        Assert.Equal(0f, loops[0].volume, 3);
        Assert.Equal(1f, loops[1].volume, 3);
    }
}
