/*
 * Lays out the survival stages as a grid map of theme areas joined by drawn paths, then replays
 * the current run's progress on it. OnInitialize walks the stage graph from the library's start
 * stage. It places each new theme two cells to the right of the previous one and each cave branch
 * two rows further out, then builds area widgets and one group of path pieces per transition. Load
 * depends on those lists: it resets every widget, restores earlier progress instantly, animates
 * the newest step, then hides behind a transparent loading screen before calling back. Grid
 * coordinates are multiplied by the area widget size, so areas sit two cells apart and paths run
 * through the cells between them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SurvivalMapScreen : AbstractScreen<SurvivalMapScreen>
{
  #region Public Properties

  public float ShowAreaActivateDuration { get { return showAreaActivateDuration; } }

  #endregion

  #region Inner Types

  /// <summary>
  /// Integer grid cell; Equals compares both coordinates and is what the occupancy and path-end
  /// checks rely on.
  /// </summary>
  private struct Point
  {
    #region Public Fields

    public readonly int X;
    public readonly int Y;

    #endregion

    #region High Level Interface

    public Point(int x, int y)
    {
      X = x;
      Y = y;
    }

    #endregion

    #region Utilities

    public Point Translate(int x, int y)
    {
      return new Point(X + x, Y + y);
    }

    public bool Equals(Point point)
    {
      return X == point.X && Y == point.Y;
    }

    #endregion
  }

  /// <summary>
  /// A theme placed at a grid cell; addStage never adds a second Area for a theme already on the
  /// map.
  /// </summary>
  private class Area
  {
    #region Public Fields

    public readonly Theme Theme;
    public readonly Point Point;

    #endregion

    #region High Level Interface

    public Area(Theme theme, Point point)
    {
      Theme = theme;
      Point = point;
    }

    #endregion
  }

  [Serializable]
  private class Transition
  {
    #region Public Fields

    [SerializeField]
    public Theme Origin;

    [SerializeField]
    public Theme Destination;

    #endregion

    #region High Level Interface

    public Transition(Theme origin, Theme destination)
    {
      Origin = origin;
      Destination = destination;
    }

    #endregion
  }

  /// <summary>
  /// Path pieces for one transition, with the sound to play and the transition they draw; Load
  /// finds a group by matching origin and destination themes.
  /// </summary>
  [Serializable]
  private class TransitionWidgetsGroup
  {
    #region Exposed Fields

    [Header("Resources")]
    [SerializeField]
    public AudioSource ShowPathSound;

    [SerializeField]
    public Transition Transition;

    [SerializeField]
    public List<Image> Widgets;

    #endregion

    #region High Level Interface

    /// <summary>
    /// Recolors each piece and moves each piece's parent object under the given container, which is
    /// how highlighted paths move from the inactive to the active container. When not instant, the
    /// sound plays once per piece and the tween lasts 80% of showAreaActivateDuration, so with a
    /// duration of 1 the color settles at 0.8 s, inside Load's wait.
    /// </summary>
    public void SetState(Color color, Transform parent, bool instant)
    {
      foreach (Image image in Widgets)
      {
        // Kills any running color tween first, so an earlier fade cannot keep overwriting the new
        // color.
        image.DOKill();
        if(instant)
          image.color = color;
        else {
          Audio.PlaySound(ShowPathSound);
          image.DOColor(color, Instance.showAreaActivateDuration * 0.8f);
        }
        image.transform.parent.SetParent(parent);
      }
    }

    #endregion
  }

  #endregion

  #region Exposed Fields

  [Header("Resources")]
  [SerializeField, AssetDropdown("Audio/SFX/UI/Animation", typeof(AudioSource), true)]
  private AudioSource showPathSound;

  [Header("References")]
  [SerializeField]
  private Transform mapContainer;

  [SerializeField]
  private Transform areasContainer;

  [SerializeField]
  private Transform inactiveTransitionsContainer;

  [SerializeField]
  private Transform activeTransitionsContainer;

  [SerializeField]
  private Image overlayImage;

  [Header("Template References")]
  [SerializeField]
  private SurvivalAreaWidget areaWidgetTemplate;

  [SerializeField]
  private GameObject transitionHorizontalTemplate;

  [SerializeField]
  private GameObject transitionVerticalTemplate;

  [SerializeField]
  private GameObject transitionCornerTopLeftTemplate;

  [SerializeField]
  private GameObject transitionCornerTopRightTemplate;

  [SerializeField]
  private GameObject transitionCornerBottomRightTemplate;

  [SerializeField]
  private GameObject transitionCornerBottomLeftTemplate;

  [Header("Settings")]
  [SerializeField]
  private Color transitionColorDefault;

  [SerializeField]
  private Color transitionColorHighlighted;

  [Space]
  [SerializeField]
  private float showFadeDuration;

  [SerializeField]
  private float showAreaActivateDuration;

  [SerializeField]
  private float hideDuration;

  #endregion

  #region Backing Fields

  /// <summary>
  /// Filled by OnInitialize and read by Load; Load skips any theme that has no widget here.
  /// </summary>
  private readonly List<SurvivalAreaWidget> areaWidgets = new List<SurvivalAreaWidget>();
  private readonly List<TransitionWidgetsGroup> transitionWidgetsGroups = new List<TransitionWidgetsGroup>();

  /// <summary>
  /// Set by Load just before Hide and invoked by OnHide once the fade-out completes.
  /// </summary>
  private Action onHideAnimationDone;

  #endregion

  #region High Level Interface

  /// <summary>
  /// Sequence: instant reset, instant restore of earlier progress, fade-in over showFadeDuration,
  /// animation of the newest step over showAreaActivateDuration, then a transparent loading screen
  /// and Hide, after which onDone runs. With zero visited themes the loops and both count checks
  /// skip, so the map shows only resting states before hiding.
  /// </summary>
  public static void Load(Action onDone)
  {
    Instance.areaWidgets.ForEach(x => x.SetState(SurvivalAreaWidget.State.Undiscovered, true));
    Instance.transitionWidgetsGroups.ForEach(x => x.SetState(Instance.transitionColorDefault, Instance.inactiveTransitionsContainer, true));

    // Marks the visited entry at index as Visited and, for index > 0, highlights the path from the
    // entry before it; a missing widget or path group is skipped.
    Action<int, bool> activateVisitedTheme = (index, instant) =>
    {
      Theme currentTheme = LevelRunData.Instance.GetVisitedThemeAtIndex(index);
      SurvivalAreaWidget currentWidget = Instance.areaWidgets.Find(x => x.Theme == currentTheme);
      if (currentWidget != null)
      {
        currentWidget.SetState(SurvivalAreaWidget.State.Visited, instant);
      }

      // All but first area should have their transition highlighted
      if (index > 0)
      {
        Theme previousTheme = LevelRunData.Instance.GetVisitedThemeAtIndex(index - 1);
        TransitionWidgetsGroup transitionWidgetsGroup = Instance.transitionWidgetsGroups.Find(x => x.Transition.Origin == previousTheme && x.Transition.Destination == currentTheme);
        if (transitionWidgetsGroup != null)
        {
          transitionWidgetsGroup.SetState(Instance.transitionColorHighlighted, Instance.activeTransitionsContainer, instant);
        }
      }
    };

    // Show previously visited themes except for last two that will be animated
    int themesCount = (LevelRunData.Instance.VisitedThemesCount == 1) ? 1 : (LevelRunData.Instance.VisitedThemesCount - 1);
    // Example: with 4 visited themes, indexes 0 to 2 are restored instantly and index 3 is left
    // for the animation; with exactly 1, index 0 is restored instantly because there is no step to
    // animate.
    for (int i = 0; i < themesCount; i++)
    {
      activateVisitedTheme(i, true);
    }

    // Every area whose theme is not in the visited list gets Unvisited or Undiscovered, depending
    // on whether its theme was discovered in survival.
    var unvisitedAreas = new List<SurvivalAreaWidget>(Instance.areaWidgets);
    foreach (Theme theme in LevelRunData.Instance.VisitedThemes)
    {
      unvisitedAreas.RemoveAll(x => x.Theme == theme);
    }

    foreach (SurvivalAreaWidget areaWidget in unvisitedAreas)
    {
      areaWidget.SetState(areaWidget.Theme.IsDiscoveredInSurvival ? SurvivalAreaWidget.State.Unvisited : SurvivalAreaWidget.State.Undiscovered, true);
    }

    // The newest area was skipped by both loops above (or set Visited if its theme also appears
    // earlier), so it is put back in its pre-visit state for the delayed call below to animate
    // from.
    if (LevelRunData.Instance.VisitedThemesCount > 1)
    {
      // If we have just finished a stage, reset the current one to its discovery state so it can be animated
      Theme lastVisitedTheme = LevelRunData.Instance.GetVisitedThemeAtIndex(LevelRunData.Instance.VisitedThemesCount - 1);
      SurvivalAreaWidget lastAreaWidget = Instance.areaWidgets.Find(x => x.Theme == lastVisitedTheme);
      if (lastAreaWidget != null)
      {
        lastAreaWidget.SetState(lastAreaWidget.Theme.IsDiscoveredInSurvival ? SurvivalAreaWidget.State.Unvisited : SurvivalAreaWidget.State.Undiscovered, true);
      }
    }

    Instance.Show();

    // Waits for the overlay fade started by Show before animating.
    CoroutineHelper.Delay(Instance.showFadeDuration, () =>
    {
      if (LevelRunData.Instance.VisitedThemesCount > 1)
      {
        // Animate transition between last two areas visited
        activateVisitedTheme(LevelRunData.Instance.VisitedThemesCount - 1, false);
      }

      CoroutineHelper.Delay(Instance.showAreaActivateDuration, () =>
      {
        LoadingScreen.Load(LoadingScreen.ScreenType.Transparent, () =>
        {
          // Stored rather than passed, because OnHide takes no argument and reads it when the
          // fade-out ends.
          Instance.onHideAnimationDone = () =>
          {
            onDone?.Invoke();
          };
          Instance.Hide(false);
        });
      });
    });
  }

  /// <summary>
  /// Rebuilds the map from the stage graph and can also be run from the inspector context menu; old
  /// widgets are cleared first so reruns do not stack duplicates.
  /// </summary>
  [ContextMenu("Initialize")]
  protected override void OnInitialize()
  {
    // Compute stages and transitions
    var areas = new List<Area>();
    var transitions = new List<Transition>();
    var visitedStages = new List<SurvivalStage>();
    // Declared before assignment so the lambda can call itself. It records the edge, places the
    // stage's theme at point, then recurses depth-first into the next stage before any cave
    // branch.
    Action<SurvivalStage, SurvivalStage, Point> addStage = null;
    addStage = (previousStage, newStage, point) =>
    {
      if(newStage == null)
        return;

      // Edges are recorded before the visited check, so a link to an already placed stage still
      // gets a path.
      if(previousStage != null)
        transitions.Add(new Transition(previousStage.Theme, newStage.Theme));

      // Stops revisiting, which also ends loops in the stage graph.
      if(visitedStages.Contains(newStage))
        return;

      visitedStages.Add(newStage);

      // Consecutive stages of one theme share one area: no area is added and the point passes on
      // unchanged. Example: T1 at (0,0) sends (2,0) on; a following T1 stage keeps (2,0) with no
      // area, and a T2 stage after it is placed at (2,0).
      bool sameTheme = previousStage != null && previousStage.Theme == newStage.Theme;
      Point nextPoint = sameTheme ? point : point.Translate(2, 0);

      if(!sameTheme) {
        // A theme already on the map ends this branch, so that stage's next stage and caves are
        // not walked from here.
        if(areas.Find(x => x.Theme == newStage.Theme) != null)
          return;

        areas.Add(new Area(newStage.Theme, point));
      }

      // The next-stage chain is placed before this stage's caves, so its row-0 cells are taken
      // when branches search for free cells.
      addStage(newStage, newStage.NextStage, nextPoint);

      var parts = new List<SurvivalPart>(newStage.ContentPrefabs);
      if(newStage.StartPartPrefab != null) {
        parts.Add(newStage.StartPartPrefab);
      }

      foreach (SurvivalPart part in parts)
      {
        if(part == null)
          continue;

        var caveOpening = part.GetComponent<CaveOpening>();
        if(caveOpening == null)
          continue;

        if(caveOpening.TargetStage == null)
          continue;

        // Branches move away from row 0: Mathf.Sign returns 1 for zero, so subtracting 0.01 makes
        // row 0 count as negative. Example: Y=0 gives offset -2, Y=2 gives +2, Y=-2 gives -2.
        int offset = Mathf.RoundToInt(Mathf.Sign(point.Y - 0.01f)) * 2;
        nextPoint = point.Translate(0, offset);
        // Steps further out by the same offset until no area occupies the cell.
        while (areas.Find(x => x.Point.Equals(nextPoint)) != null)
          nextPoint = nextPoint.Translate(0, offset);

        addStage(newStage, caveOpening.TargetStage, nextPoint);
      }
    };
    addStage(null, SurvivalLibrary.Instance.SurvivalStartStage, new Point(0, 0));

    // Compute transition paths
    ClearWidgets();

    // One grid step equals one widget width or height.
    Vector2 widgetSize = areaWidgetTemplate.GetComponent<RectTransform>().sizeDelta;
    foreach (Area area in areas)
    {
      var widget = Instantiate(areaWidgetTemplate, areasContainer);
      widget.Initialize(area.Theme);
      widget.transform.localPosition = new Vector2(area.Point.X, area.Point.Y) * widgetSize;
      areaWidgets.Add(widget);
    }

    // Same-theme edges come from stages sharing one area and get no path.
    transitions.RemoveAll(x => x.Origin == x.Destination);
    foreach (Transition transition in transitions)
    {
      Area origin = areas.Find(x => x.Theme == transition.Origin);
      Area destination = areas.Find(x => x.Theme == transition.Destination);
      if(origin == null || destination == null)
        continue;

      var track = new List<Point>();
      Point currentPoint = origin.Point;

      track.Add(origin.Point);

      Action<int, int> stepppp = (x, y) =>
      {
        currentPoint = currentPoint.Translate(x, y);
        track.Add(currentPoint);
      };

      // Every path leaves its origin one cell to the right; if that cell is already left of the
      // destination, the path is origin, that cell, destination.
      stepppp(1, 0);
      if (!currentPoint.Equals(destination.Point.Translate(-1, 0)))
      {
        // Otherwise it goes vertically to one row from the destination, horizontally to the column
        // left of it, into that cell, then the destination. Example: (0,0) to (2,-2) gives (0,0),
        // (1,0), (1,-1), (1,-2), (2,-2). For a destination on the same row, Sign(0) is 1, so the
        // path climbs one row first.
        int offsetY = Mathf.RoundToInt(Mathf.Sign(destination.Point.Y - currentPoint.Y));
        while (Mathf.Abs(destination.Point.Y - currentPoint.Y) != 1)
          stepppp(0, offsetY);

        int stepX = Mathf.RoundToInt(Mathf.Sign(destination.Point.X - currentPoint.X));
        while (currentPoint.X != destination.Point.X - 1)
          stepppp(stepX, 0);

        track.Add(destination.Point.Translate(-1, 0));
      }

      track.Add(destination.Point);

      var transitionWidgetsGroup = new TransitionWidgetsGroup
      {
        ShowPathSound = showPathSound,
        Transition = transition,
        Widgets = new List<Image>()
      };
      // The endpoints are area cells, so pieces are made only for inner cells, each shaped by its
      // neighbors.
      for (int i = 1; i < track.Count - 1; i++)
        transitionWidgetsGroup.Widgets.Add(InstantiateTransitionPart(track[i], track[i - 1], track[i + 1], widgetSize));

      transitionWidgetsGroups.Add(transitionWidgetsGroup);
    }

    // Always center map container
    mapContainer.transform.localPosition = Vector3.zero;
    if (areaWidgets.Count > 0)
    {
      Vector2 min = areaWidgets[0].transform.localPosition;
      Vector2 max = areaWidgets[0].transform.localPosition;
      foreach (SurvivalAreaWidget areaWidget in areaWidgets)
      {
        min = Vector2.Min(min, areaWidget.transform.localPosition);
        max = Vector2.Max(max, areaWidget.transform.localPosition);
      }

      Vector2 position = 0.5f * (min + max);
      // Only X is centered; Y stays zero so row 0 keeps the container's vertical position.
      // Example: areas from x=-100 to x=500 shift the map by -200.
      position.y = 0;
      mapContainer.transform.localPosition = -position;
    }
  }

  protected override void OnShow()
  {
    gameObject.SetActive(true);

    // The overlay starts opaque and fades out to reveal the map; killing its tweens stops a
    // running hide fade, so that fade's completion cannot deactivate the screen afterward.
    overlayImage.DOKill();
    overlayImage.SetAlpha(1);
    overlayImage.DOFade(0.0f, showFadeDuration);
  }

  protected override void OnHide()
  {
    overlayImage.DOKill();
    overlayImage.SetAlpha(0);
    // Fades the overlay back in, then deactivates the object and runs the callback stored by Load.
    overlayImage.DOFade(1.0f, hideDuration).OnComplete(() =>
    {
      gameObject.SetActive(false);

      onHideAnimationDone?.Invoke();
    });
  }

  #endregion

  #region Utilities

  /// <summary>
  /// Picks the shape from the cells before and after: same row gives horizontal, same column
  /// vertical, otherwise a corner whose variant depends on whether position was entered vertically
  /// (position.X == from.X). Example on the path above: (1,0) gets bottom-left, (1,-1) vertical,
  /// (1,-2) top-right.
  /// </summary>
  private Image InstantiateTransitionPart(Point position, Point from, Point to, Vector2 size)
  {
    GameObject template;
    if (to.Y > from.Y)
    {
      if (to.X > from.X)
      {
        template = position.X == from.X ? transitionCornerBottomRightTemplate : transitionCornerTopLeftTemplate;
      }
      else if (to.X < from.X)
      {
        template = position.X == from.X ? transitionCornerBottomLeftTemplate : transitionCornerTopRightTemplate;
      }
      else
      {
        template = transitionVerticalTemplate;
      }
    }
    else if (to.Y < from.Y)
    {
      if (to.X > from.X)
      {
        template = position.X == from.X ? transitionCornerTopRightTemplate : transitionCornerBottomLeftTemplate;
      }
      else if (to.X < from.X)
      {
        template = position.X == from.X ? transitionCornerTopLeftTemplate : transitionCornerBottomRightTemplate;
      }
      else
      {
        template = transitionVerticalTemplate;
      }
    }
    else
    {
      template = transitionHorizontalTemplate;
    }

    var instance = Instantiate(template, inactiveTransitionsContainer);
    instance.transform.localPosition = new Vector2(position.X, position.Y) * size;
    // This first Image is the one SetState recolors and whose parent it reparents.
    return instance.GetComponentInChildren<Image>();
  }

  [ContextMenu("Clear Widgets")]
  private void ClearWidgets()
  {
    // Destroys all built widgets and empties both lists so OnInitialize rebuilds from scratch.
    areasContainer.gameObject.DestroyAllChildren();
    inactiveTransitionsContainer.gameObject.DestroyAllChildren();
    activeTransitionsContainer.gameObject.DestroyAllChildren();

    transitionWidgetsGroups.Clear();
    areaWidgets.Clear();
    mapContainer.transform.localPosition = Vector3.zero;
  }

  #endregion
}
