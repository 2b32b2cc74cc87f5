/*
 * Runs the startup splash. It can wipe saved data, sets the frame rate and logging, and
 * initializes the app's services in a fixed order. It then plays a movie from StreamingAssets and
 * loads the next scene. Two paths can finish the scene: the Start coroutine after playback, or the
 * FadeOut coroutine started when the video reaches its end. The fadeStarted flag makes sure only
 * one of them loads the scene. In the editor the movie is skipped entirely.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class SplashScene : MonoBehaviour {

	[Header("References")]
	[SerializeField] private VideoPlayer videoPlayer;

	[Header("Settings")]
	[Tooltip("Path to High Res movie in Streaming Assets folder. E.g. 'MyFolder/StarWars.mp4'.")]
	[SerializeField] private string moviePath;

	[Tooltip("Name of scene that is supposed to open after movie is done playing.")]
	[SerializeField] private string nextSceneName;
	
	[SerializeField] private float fadeOutDuration;

	private bool fadeStarted;
	
	IEnumerator Start() {
		// The flag is written back as 1 after the wipe, so every later startup also wipes until it
		// is set to another value.
		if (PlayerPrefs.GetInt("DeleteAllPlayerPrefsOnStartup", 0) == 1) {
			Persistence.DeleteAll();
			PlayerPrefs.SetInt("DeleteAllPlayerPrefsOnStartup", 1);
		}
		Application.targetFrameRate = 60;
		// Logging is switched off entirely in non-debug builds.
		Debug.unityLogger.logEnabled = PriteTixBuildParameters.DEBUG_BUILD;
		if (PriteTixBuildParameters.DEBUG_BUILD) {
			SRDebug.Init();
		}
		// Initialize services
		Localization.Load();
		Analytics.Initialize();
		Monetization.Initialize();
		Experience.Initialize();
		Persistence.Initialize();
		LocalNotificationManager.Initialize();
		ABTesting.Initialize();
		
		// cancel
		if (Application.isEditor) {
			// The editor asks for notification permission and leaves right away, without playing
			// the video.
			HandleNotificationPermission();
			SceneManager.LoadScene(nextSceneName);
			Destroy(gameObject);
			yield break;
		}
		// log event
		Analytics.Service.DispatchUIScreenOpened(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.PUBLISHER_SPLASH);
		
		// setup video player
		videoPlayer.url = Application.streamingAssetsPath + "/" + moviePath;
		// Reaching the end of the video starts FadeOut, which takes over loading the next scene.
		videoPlayer.loopPointReached += OnVideoDone;

		// kick off playback
		videoPlayer.Play();
		// isPlaying is polled only after 4 seconds, so a player that has not started yet is not
		// mistaken for a finished one.
		yield return new WaitForSeconds(4);

		// wait till video is done playing back
		while (videoPlayer.isPlaying) {
			yield return null;
		}
		// From here the scene loads directly only when FadeOut was not started; otherwise FadeOut
		// loads it.
		videoPlayer.loopPointReached -= OnVideoDone;
		if (fadeStarted) {
			yield break;
		}

		// load next scene
		SceneManager.LoadScene(nextSceneName);
		Destroy(gameObject);
	}

	private void OnVideoDone(VideoPlayer videoPlayer) {
		fadeStarted = true;
		StartCoroutine(FadeOut());
	}
	
	private IEnumerator FadeOut() {
		float time = 0;
		while (time < fadeOutDuration) {
			time += Time.deltaTime;
			float progress = Mathf.Clamp01(time / fadeOutDuration);
			videoPlayer.targetCameraAlpha = 1 - progress;
			// Breaking on full progress skips one extra frame wait. For example, with a duration
			// of 0.5 and 60 frames per second, progress reaches 1 after about 30 frames. A
			// duration of 0 skips the loop and jumps straight to alpha 0.
			if (progress == 1) {
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		videoPlayer.targetCameraAlpha = 0;
		
		yield return new WaitForEndOfFrame();
		HandleNotificationPermission();
		SceneManager.LoadScene(nextSceneName);
		Destroy(gameObject);
	}

	private void HandleNotificationPermission() {
		// The completed quest makes the permission prompt appear only once across launches.
		if (Persistence.IsQuestCompleted(Quest.SeenNotificationPermission)) {
			return;
		}
		LocalNotificationManager.AskPermission();
		Persistence.CompleteQuest(Quest.SeenNotificationPermission);
	}
}
