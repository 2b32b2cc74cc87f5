/*
 * Builds a horizontally snapping, paged selector of level packs. OnInitialize splits the library's
 * packs into page widgets once. Each OnShow creates a scroll-snap from a prefab if none exists and
 * reparents the existing pages and pagination toggles into it. OnHide moves them back under this
 * screen and destroys the snap after the hide animation. Activating a page sets its theme, moves
 * the camera by the theme's index in its group, and keeps pack widgets built only for that page
 * and its direct neighbours.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class LevelPackSelectScreen : AbstractScreen<LevelPackSelectScreen>
{
	public LevelPacksPageWidget ActivePageWidget { get; private set; }

	[Header("Settings")]
	[SerializeField]
	private float sceneryMovementDistance = 100f;

	[Header("Resources")]
	[SerializeField]
	private HorizontalScrollSnap scrollSnapPrefab = null;

	[SerializeField]
	private LevelPacksPageWidget pagePrefab = null;

	[SerializeField]
	private Toggle paginationTogglePrefab = null;

	[SerializeField, AssetDropdown("Audio/SFX/UI/Other", typeof(AudioSource), true)]
	private AudioSource movePageSound = null;

	[Header("References")]
	[SerializeField]
	private Transform scrollSnapContainer = null;

	/// <summary>
	/// Filled together in ConstructPages, so page i and pagination toggle i always belong together.
	/// </summary>
	private readonly List<LevelPacksPageWidget> pages = new List<LevelPacksPageWidget>();
	private readonly List<Toggle> paginationDots = new List<Toggle>();

	public event Action<LevelPack> OnLevelPackSelected;

	private HorizontalScrollSnap scrollSnap;
	private Coroutine delayOtherPageActivationRoutine;
	private int currentPageIndex;

	public void GotoPage(LevelPack levelPack)
	{
		// Find yields null when no page holds the pack, and IndexOf(null) then gives -1, which
		// falls back to the current page.
		LevelPacksPageWidget page = pages.Find(x => x.ContainsPack(levelPack));
		int pageIndex = pages.IndexOf(page);
		if (pageIndex == -1)
		{
			pageIndex = currentPageIndex;
			page = pages[currentPageIndex];
		}
		currentPageIndex = pageIndex;

		// Enable new Level pack
		page.SetVisible(true);

		// Change screen
		scrollSnap.StartingScreen = pageIndex;
		scrollSnap.JumpOnEnable = true;
		scrollSnap.CurrentPage = pageIndex;
		SetActivePage(pageIndex);

		// Disable later than new Level pack
		CoroutineHelper.Stop(delayOtherPageActivationRoutine);
		// Earlier pages are shown at once and later pages are hidden and shown again 0.2 seconds
		// later. Stopping the previous delay first keeps an older call from showing pages this
		// call just hid.
		List<LevelPacksPageWidget> laterPages = new List<LevelPacksPageWidget>();
		for (int i = 0; i < pages.Count; i++)
		{
			if (i < pageIndex)
			{
				pages[i].SetVisible(true);
			}

			if (i > pageIndex)
			{
				pages[i].SetVisible(false);
				laterPages.Add(pages[i]);
			}
		}

		delayOtherPageActivationRoutine = CoroutineHelper.Delay(0.2f, () =>
		{
			laterPages.ForEach(x => x.SetVisible(true));
		});
	}

	protected override void OnInitialize()
	{
		ConstructPages();
	}

	protected override void OnShow()
	{
		gameObject.SetActive(true);

		ReinstantiateScrollSnap();

		pages.ForEach(x => x.UpdateVisuals());
	}

	protected override void OnHide()
	{
		// Kills running camera tweens without completing them before the screen hides.
		SingletonMonoBehaviour<CameraPositioner>.Instance.transform.DOKill(false);
		// The scroll-snap is destroyed only after the hide animation finishes.
		DeactivateAfterAnimatedHide(() => DestroyScrollSnap());
	}

	private void OnSelectionPageChangedEvent(int pageIndex)
	{
		Audio.PlaySound(movePageSound);
		SetActivePage(pageIndex);
	}

	private void OnPagePackClicked(LevelPacksPageWidget page, LevelPack pack)
	{
		// A pack on a neighbouring page first scrolls that page into view; only a click on the
		// active page selects the pack.
		if (page != ActivePageWidget)
		{
			scrollSnap.GoToScreen(pages.IndexOf(page));
		}
		else
		{
			OnLevelPackSelected?.Invoke(pack);
		}
	}

	private void ConstructPages()
	{
		// A copy is taken so that removing packs as they are placed leaves the library's list
		// unchanged.
		List<LevelPack> validLevelPacks = new List<LevelPack>(LevelPackLibrary.Instance.Packs);

		while (validLevelPacks.Count > 0)
		{
			LevelPacksPageWidget page = Instantiate(pagePrefab, transform);
			List<LevelPack> constructedLevelPacks = new List<LevelPack>();

			// Packs fill a page until it is full, none remain, or the next pack marks a start of
			// page. For example, with three slots and packs A, B, C where C starts a page, the
			// first page gets A and B and the next page starts with C.
			while (!page.IsFull && validLevelPacks.Count > 0)
			{
				page.AddPack(validLevelPacks[0]);
				constructedLevelPacks.Add(validLevelPacks[0]);
				validLevelPacks.RemoveAt(0);

				if (validLevelPacks.Count > 0 && validLevelPacks[0].IsStartOfPage)
				{
					break;
				}
			}

			page.OnLevelPackClicked += OnPagePackClicked;
			pages.Add(page);

			Toggle pageSelectToggle = Instantiate(paginationTogglePrefab, transform);
			// Searches inactive children too; the badge covers each pack on this page and each
			// pack's time-trials reward.
			NewRewardWidget newRewardWidget = pageSelectToggle.GetComponentInChildren<NewRewardWidget>(true);
			if (newRewardWidget != null)
			{
				foreach (LevelPack levelPack in constructedLevelPacks)
				{
					newRewardWidget.AddReward(levelPack);
					newRewardWidget.AddReward(levelPack.TimeTrialsReward);
				}
				newRewardWidget.UpdateVisibility();
			}
			paginationDots.Add(pageSelectToggle);
		}
	}

	private void SetActivePage(int pageIndex)
	{
		// An index of -1 changes nothing.
		if (pageIndex == -1)
		{
			return;
		}
		currentPageIndex = pageIndex;

		ActivePageWidget = pages[pageIndex];

		Theme pageTheme = ActivePageWidget.GetPageTheme();

		// Destruct level where reference to pool are still held
		AbstractLevel.DestructLevel(true, true, true);
		Theme.SetTheme(pageTheme, true, true);
		SingletonMonoBehaviour<CameraPositioner>.Instance.ResetMaxPositionX();

		Vector3 scenePosition = SingletonMonoBehaviour<CameraPositioner>.Instance.transform.position;
		// For example, a theme index of 2 with the default distance of 100 places the camera at x
		// = 200.
		scenePosition.x = pageTheme.ThemeIndexInGroup * sceneryMovementDistance;
		SingletonMonoBehaviour<CameraPositioner>.Instance.transform.position = scenePosition;

		// Destruct not used Level pack Widgets for performance preservation
		int minPageDistanceForDestruction = 1;
		// With pageIndex 3, pages 2, 3 and 4 keep their pack widgets and every other page has them
		// torn down; far pages are torn down before near pages are built.
		for (int i = 0; i < pages.Count; i++)
		{
			if (Mathf.Abs(pageIndex - i) > minPageDistanceForDestruction)
			{
				pages[i].DestructPackWidgetsIfNeeded();
			}
		}

		for (int i = 0; i < pages.Count; i++)
		{
			if (Mathf.Abs(pageIndex - i) <= minPageDistanceForDestruction)
			{
				pages[i].ConstructPackWidgetsIfNeeded();
			}
		}
	}

	private void ReinstantiateScrollSnap()
	{
		// An existing scroll-snap is kept, so showing the screen again does not create a second
		// one.
		if (scrollSnap != null)
		{
			return;
		}

		scrollSnap = Instantiate(scrollSnapPrefab, scrollSnapContainer);
		scrollSnap.transform.Reset();

		Transform paginationContainer = scrollSnap.GetComponentInChildren<ToggleGroup>(true).transform;
		paginationDots.ForEach(x => x.transform.SetParent(paginationContainer));
		pages.ForEach(x => x.transform.SetParent(scrollSnap._screensContainer));

		scrollSnap.enabled = true;
		scrollSnap.OnSelectionPageChangedEvent.AddListener(OnSelectionPageChangedEvent);
		scrollSnap.CurrentPage = 0;
	}

	private void DestroyScrollSnap()
	{
		if (scrollSnap == null)
		{
			return;
		}

		// Listeners are cleared and the pages and toggles are moved back under this screen before
		// destruction, so they survive when the scroll-snap object is destroyed.
		scrollSnap.OnSelectionPageChangedEvent.RemoveAllListeners();
		pages.ForEach(x =>
		{
			x.transform.SetParent(transform);
			x.DestructPackWidgetsIfNeeded();
		});
		paginationDots.ForEach(x => x.transform.SetParent(transform));

		Destroy(scrollSnap.gameObject);
	}
}
