/*
 * Exercises the framework through the game's own callers. It covers Surface mesh building for a
 * plain floor and for a floor holding a pool, the remote settings wait while game time is stopped,
 * TimerWidget formatting, and the engine loop's muting by the sound-effects setting. Surfaces come
 * from NewSurface on an inactive object, are activated, meshed with UpdateMesh, and have their
 * triangles checked by Windings for facing the camera.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The in-house framework (mesh, audio, strings, coroutines) as the game's own callers use it.</summary>
public class FrameworkTests : GameDataTest
{
    [Fact]
    public void FloorSurfaceBuildsAGroundMeshFacingTheCamera()
    {
        // A peak of three points: up from (-5, 0) to (0, 2), then down to (5, 0).
        var surface = NewSurface(new Vector2(-5, 0), new Vector2(0, 2), new Vector2(5, 0));
        surface.gameObject.SetActive(true);

        surface.UpdateMesh();

        var mesh = surface.GetComponent<MeshFilter>().sharedMesh;
        var v = mesh.vertices;
        int[] t = mesh.GetTriangles(0);
        // Three strips (flat-edge, edge-clay, clay-vertical) of two rings of three points, then the fill.
        Assert.Equal(23, v.Length);
        Assert.Equal(23, mesh.colors.Length);
        // The v coordinates fall into four bands from 0.9 down to 0.3, and the last vertex carries
        // the lowest band.
        Assert.Equal(new[] { 0.9f, 0.7f, 0.5f, 0.3f }, mesh.uv.Select(uv => uv.y).Distinct());
        Assert.Equal(0.3f, mesh.uv[22].y);
        Assert.Equal(-200f, v.Min(p => p.y));
        // 12 strip triangles and 3 fill triangles, each clockwise as the camera sees it, so none is culled.
        Assert.Equal(45, t.Length);
        // Every winding is strictly negative, so no triangle is back-facing or of zero area.
        Assert.All(Windings(v, t), w => Assert.True(w < 0f));
    }

    [Fact]
    public void RemoteSettingsWaitCountsRealTimeWhileGameTimeIsStopped()
    {
        // The startup tasks run with time stopped (TaskManager), and the game waits on this.
        RemoteSettingsProvider.Available = false;
        // A time scale of zero stops game time, so only a wait that counts real time can end here.
        Time.timeScale = 0f;

        RemoteSettingsProvider.Initialize();
        // Six frames of 0.02 s (0.12 s) are not enough for the wait, but a seventh (0.14 s) is.
        Engine.RunFrames(6, 0.02f);
        Assert.False(RemoteSettingsProvider.Available);

        Engine.RunFrames(1, 0.02f);
        Assert.True(RemoteSettingsProvider.Available);
    }

    [Fact]
    public void TimerWidgetShowsMinutesSecondsAndTruncatedHundredths()
    {
        var timer = Make<TimerWidget>("timer");
        var texts = new[] { Make<TMPro.TextMeshProUGUI>("a"), Make<TMPro.TextMeshProUGUI>("b") };
        timer.Set("timerTexts", texts);

        // 75.459 s is 1 minute 15.459 s, and the hundredths are cut rather than rounded, giving 45
        // and not 46.
        timer.SetTime(75.459f);
        Assert.All(texts, t => Assert.Equal("1:15.45", t.text));
        // Under a minute the minutes part is left out, so 9.05 s shows as "9.05".
        timer.SetTime(9.05f);
        Assert.All(texts, t => Assert.Equal("9.05", t.text));
    }

    [Fact]
    public void EngineLoopFallsSilentWhileSoundEffectsAreOffAndKeepsRunning()
    {
        var engine = ScriptableObject.CreateInstance<EngineSound>();
        var prefab = Make<AudioSource>("engine loop");
        prefab.volume = 0.8f;
        prefab.clip = new AudioClip { length = 1f };
        engine.Set("engineLoop", prefab);
        // Sound effects start on, and the finally block restores this shared setting for the tests
        // that follow.
        Persistence.SFXEnabled = true;
        try
        {
            engine.Start();
            var loop = Object.FindObjectsOfType<AudioLoop>().Single().Source;
            Assert.True(loop.isPlaying);
            Assert.False(loop.mute);

            // Turning sound effects off mutes the running loop without stopping it, and one-shot
            // sounds get no source at all.
            Persistence.SFXEnabled = false;
            Assert.True(loop.mute);
            Assert.True(loop.isPlaying);
            Assert.Null(Audio.PlaySound(prefab));

            Persistence.SFXEnabled = true;
            Assert.False(loop.mute);
            // SetMute mutes the loop without touching the prefab's 0.8 volume.
            engine.SetMute(true);
            Assert.True(loop.mute);
            Assert.Equal(0.8f, loop.volume);
        }
        finally
        {
            Persistence.SFXEnabled = true;
        }
    }

    [Fact]
    public void PoolOnAFloorGetsWaterSubmeshesAndATriggerCollider()
    {
        var surface = NewSurface(new Vector2(-10, 0), new Vector2(-4, -3), new Vector2(4, -3), new Vector2(10, 0));
        var curve = surface.WaterCurve;
        // Every water layer uses a straight curve from 0 to 1.
        curve.EdgeWaterCurve = curve.ClayWaterCurve = curve.GroundWaterCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        // The two bottom points at y = -3 belong to the pool "pool", whose surface runs at y = -1
        // from x = -4 to 4.
        surface.Points[1].HasWater = surface.Points[2].HasWater = true;
        surface.Points[1].WaterId = surface.Points[2].WaterId = "pool";
        surface.Waters.Add(new Surface.Water { Id = "pool", Points = { new Vector2(-4, -1), new Vector2(4, -1) } });
        var go = surface.gameObject;
        go.SetActive(true);

        surface.UpdateMesh();

        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        // Ground, then the water's edge, waves and body, which face the camera.
        Assert.Equal(4, mesh.subMeshCount);
        // Submeshes 1 to 3 are the water. Each must have some front-facing triangle and none
        // back-facing beyond a 1e-4 tolerance, so zero-area triangles pass.
        for (int sub = 1; sub < 4; sub++)
        {
            var windings = Windings(mesh.vertices, mesh.GetTriangles(sub));
            Assert.Contains(windings, w => w < 0f);
            Assert.All(windings, w => Assert.True(w < 1e-4f));
        }
        var pool = go.GetComponentsInChildren<PolygonCollider2D>().Single(c => c.name == "Water: pool");
        Assert.True(pool.isTrigger);
        Assert.Equal(LayerMask.NameToLayer("Water"), pool.gameObject.layer);
        Assert.Equal(LayerMask.NameToLayer("WaterEdge"), go.GetComponentInChildren<EdgeCollider2D>().gameObject.layer);
    }

    /// <summary>A floor surface through the points, on an inactive object as in a level prefab.</summary>
    static Surface NewSurface(params Vector2[] points)
    {
        var go = new GameObject("surface");
        // Inactive, so the mesh filter, renderer, collider and Surface are all in place before any
        // of them wakes.
        go.SetActive(false);
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        go.AddComponent<MeshRenderer>();
        go.AddComponent<PolygonCollider2D>();
        var surface = go.AddComponent<Surface>();
        surface.WaterCurve = ScriptableObject.CreateInstance<WaterCurve>();
        foreach (var p in points)
            surface.Points.Add(new Surface.Point { Position = p });
        return surface;
    }

    /// <summary>Twice the signed area of each triangle as the camera sees it: negative is clockwise, a front face.</summary>
    static List<float> Windings(Vector3[] v, int[] t)
    {
        var result = new List<float>();
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
            // This is the z of the cross product (b - a) x (c - a). For a (0,0), b (0,1), c (1,0)
            // it gives 0·0 - 1·1 = -1, which is clockwise.
            result.Add((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x));
        }
        return result;
    }
}
