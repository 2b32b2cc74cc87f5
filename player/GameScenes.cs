using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// What each scene the game loads holds, as its scene file would: the first scene's SplashScene
/// (with the name of the next scene), then GameInitializer with the loading screen, then "Main"
/// with GameFSM and every screen and scene singleton the states look up. An object's values that
/// the scene file sets are in Scenes/<scene>/<class>.json (Engine.SetSceneValues), or set below;
/// the stand-in fills the rest of its serialized fields (Engine.CreateSceneObjects).
/// </summary>
public static class GameScenes
{
	public const string First = "Splash";
	public const string Initialization = "Initialization";
	public const string Main = "Main";
	const string IntroductionStage = "Content/Endless/Forest/Introduction";
	const string LevelPacksPage = "UI/LevelPacksPage";
	static readonly string[] Hints = { "AccelerateHint", "AccelereToFillHint", "DiveHint", "FireBarHint", "FlushHint", "GoDownHint", "HoldDeviceHint", "PullUpHint", "StabilizeHint" };

	/// <summary>Registers the scenes.</summary>
	public static void Register()
	{
		Type[] initialization = { typeof(GameInitializer), typeof(LoadingScreen) };

		SceneManager.RegisterScene(First, () => Engine.CreateSceneObjects(new[] { typeof(SplashScene) }, c => c.Set("nextSceneName", Initialization)));
		SceneManager.RegisterScene(Initialization, () => Engine.CreateSceneObjects(initialization, c => SceneValues(Initialization, c)));
		SceneManager.RegisterScene(Main, () => Engine.CreateSceneObjects(
			new[] { new[] { typeof(GameFSM) }.Concat(States()).ToArray(), MainCamera }.Concat(SceneSingletons().Except(initialization).Select(t => new[] { t })), c =>
			{
				SceneValues(Main, c);
				if (c is AbstractFSM)
					c.Set("showLog", true);
				// The introduction starts on the introduction's first stage.
				if (c is IntroductionGameplayState)
					c.Set("startStage", Resources.Load<SurvivalStage>(IntroductionStage));
				// The level pack pages hold the packs at their locators.
				if (c is LevelPackSelectScreen)
					c.Set("pagePrefab", Resources.Load<LevelPacksPageWidget>(LevelPacksPage));
				// The hint screen holds one hint widget per hint the game shows, named after it.
				if (c is HintScreen)
					foreach (string hint in Hints)
						UnityEngine.Object.Instantiate(Resources.Load<HintWidget>("UI/Hints/" + hint), c.transform).name = hint;
			}));
	}

	// The values that the scene file sets on an object, if it sets any.
	static void SceneValues(string scene, Component c)
	{
		string file = Path.Combine(AppContext.BaseDirectory, "Scenes", scene, c.GetType().Name + ".json");
		if (File.Exists(file))
			Engine.SetSceneValues(c, File.ReadAllText(file));
	}

	/// <summary>Loads the first scene, as the engine does at launch.</summary>
	public static void Start()
	{
		SceneManager.LoadScene(First);
	}

	// Every state of the game: they sit on the FSM's object, idle until it enters them.
	static IEnumerable<Type> States()
	{
		return GameTypes(t => typeof(AbstractState).IsAssignableFrom(t) && !typeof(AbstractFSM).IsAssignableFrom(t));
	}

	// The main camera, whose shaker the game finds with FindObjectOfType.
	static readonly Type[] MainCamera = { typeof(Camera), typeof(CameraShaker) };

	// Singletons that are parts of the plane and of the level pieces, which the game instantiates
	// itself: they are not in the scene.
	static readonly Type[] PrefabParts = { typeof(PlaneController), typeof(SurvivalSpawnpoint), typeof(HangarDoor), typeof(CinematicLocator) };

	// Every concrete screen (AbstractScreen<T>) and scene singleton (SingletonMonoBehaviour<T>)
	// of the game.
	static IEnumerable<Type> SceneSingletons()
	{
		return GameTypes(t => !PrefabParts.Contains(t) && (Derives(t, typeof(AbstractScreen<>)) || Derives(t, typeof(SingletonMonoBehaviour<>))));
	}

	// The game's concrete, non-generic classes that match, in a fixed order.
	static IEnumerable<Type> GameTypes(Func<Type, bool> match)
	{
		return typeof(GameFSM).Assembly.GetTypes()
			.Where(t => !t.IsAbstract && !t.IsGenericType && match(t))
			.OrderBy(t => t.FullName, StringComparer.Ordinal);
	}

	static bool Derives(Type type, Type genericBase)
	{
		for (var t = type.BaseType; t != null; t = t.BaseType)
			if (t.IsGenericType && t.GetGenericTypeDefinition() == genericBase)
				return true;
		return false;
	}
}
