/*
 * Checks SplashScene's timeline on simulated 0.05 s frames: the movie plays first, then fades out
 * over fadeOutDuration, and then the next scene loads exactly once while the splash object is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

public class SplashSceneTests : GameDataTest
{
    [Fact]
    public void SplashPlaysItsMovieFadesOutThenLoadsTheNextSceneOnce()
    {
        int loads = 0;
        SceneManager.RegisterScene("Loading", () => { loads++; new GameObject("loading contents"); });
        var go = new GameObject("splash");
        // Inactive while its fields are set, so that SplashScene wakes with them already in place.
        go.SetActive(false);
        var splash = go.AddComponent<SplashScene>();
        var video = go.AddComponent<VideoPlayer>();
        splash.Set("videoPlayer", video);
        splash.Set("moviePath", "Intro/intro.mp4");
        splash.Set("nextSceneName", "Loading");
        splash.Set("fadeOutDuration", 0.5f);
        VideoPlayer.videoLength = 2f;
        try
        {
            go.SetActive(true);
            // 38 frames of 0.05 s make 1.9 s, just short of the 2 s movie, so it is still playing.
            Engine.RunFrames(38, 0.05f);
            Assert.True(video.isPlaying);
            Assert.EndsWith("/Intro/intro.mp4", video.url);

            // After 6 more frames (2.2 s in total) the fade is under way, so the alpha sits
            // strictly between 0 and 1 and nothing has loaded yet.
            Engine.RunFrames(6, 0.05f);
            Assert.InRange(video.targetCameraAlpha, 0.01f, 0.99f);
            Assert.Equal(0, loads);

            // By 5.2 s the load has happened, and only once.
            Engine.RunFrames(60, 0.05f);
            Assert.Equal(1, loads);
            Assert.False(splash);
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "loading contents");
        }
        finally
        {
            // videoLength is static, so it is reset even when an assertion fails.
            VideoPlayer.videoLength = 0f;
            Debug.unityLogger.logEnabled = true;
        }
    }
}
