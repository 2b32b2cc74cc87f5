/*
 * Tracks which screens are showing and reports the frontmost one to analytics once per change. A
 * show adds or refreshes an entry in a shared static list and may make it current. A hide removes
 * entries and falls back to the latest popup, otherwise the latest entry. A lazily created
 * component's LateUpdate runs the current entry's dispatch action when it differs from the last
 * one seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScreenShowRecorder : MonoBehaviour {
	private class ActiveScreen {
		public AbstractScreen Screen;
		public Analytics.ScreenCategory Category;
		public string Name;

		public Action DispatchAction;
	}

	private static List<ActiveScreen> screens = new List<ActiveScreen>();
	private static ScreenShowRecorder instance;
	private static ActiveScreen currentScreen;
	private static ActiveScreen previousScreen;

	public static void DispatchScreenShow(AbstractScreen screen, Analytics.ScreenCategory category, Analytics.ScreenName name, Action overrideDispatchAction = null) {
		DispatchScreenShow(screen, category, name.ToString(), overrideDispatchAction);
	}

	public static void DispatchScreenShow(AbstractScreen screen, Analytics.ScreenCategory category, string name, Action overrideDispatchAction = null) {
		if (category == Analytics.ScreenCategory.NONE) return;
		if (name == Analytics.ScreenName.NONE.ToString()) return;

		InitializeIfNeeded();

		ActiveScreen activeScreen;

		// A show repeated with the same screen, category and name reuses its entry and moves it to
		// the end of the list, so it ranks as the newest.
		activeScreen = screens.Find(x => x.Screen == screen && x.Category == category && x.Name.ToString() == name);

		if (activeScreen == null) {
			activeScreen = new ActiveScreen { Screen = screen, Category = category, Name = name };
		} else {
			screens.Remove(activeScreen);
		}

		// The default action reads Category and Name from the entry when it runs, not when it is
		// built.
		if (overrideDispatchAction == null) {
			activeScreen.DispatchAction = delegate {
				Analytics.Service.DispatchUIScreenOpened(activeScreen.Category, activeScreen.Name);
			};
		} else {
			activeScreen.DispatchAction = overrideDispatchAction;
		}

		screens.Add(activeScreen);

		// A popup always becomes current, but a non-popup shown while a popup is current does not
		// replace it.
		if (currentScreen == null || screen.IsPopup() || !currentScreen.Screen.IsPopup()) {
			currentScreen = activeScreen;
		}
	}

	public static void DispatchScreenHide(AbstractScreen screen) {
		// Removes every entry for this screen, whatever its category or name.
		int removedCount = screens.RemoveAll((x) => x.Screen == screen);

		if (removedCount == 0) {
			Debug.LogWarning("Screen '" + screen.name + "' was hid but was never showed.");
			return;
		}

		if (currentScreen == null) return;
		if (currentScreen.Screen != screen) return;

		currentScreen = screens.FindAll((x) => x.Screen.IsPopup()).GetLast();

		if (currentScreen == null) {
			currentScreen = screens.GetLast();
		}
	}

	private static void InitializeIfNeeded() {
		if (instance != null) return;
		instance = new GameObject(typeof(ScreenShowRecorder).Name).AddComponent<ScreenShowRecorder>();
	}

	private void LateUpdate() { // when popup is hid and new Screen is shown
		// References are compared, so re-showing the entry that is already current sends nothing.
		// If current changes several times in one frame, only the last value dispatches.
		if (currentScreen == previousScreen) return;

		previousScreen = currentScreen;

		if (currentScreen == null) return;

		if (currentScreen.DispatchAction != null) {
			currentScreen.DispatchAction();
		}
	}
}
