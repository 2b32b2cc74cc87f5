/*
 * Screen that finds child HintWidgets by GameObject name and shows one current hint at a time,
 * plus any hints marked to keep showing. Each frame it moves four hint transforms to positions
 * supplied by PlaneInputScreen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HintScreen : AbstractScreen<HintScreen>
{

  // PUBLIC METHODS

  #region Public Methods

  public void ShowHint(string hintName, bool instant = false, bool keepShowing = false)
  {
    Show();

    // Passing hideAll false hides only the previous current hint, and not even that if it is in
    // keepShowingHints.
    HideHints(instant, false);

    // Matches on GameObject name; with duplicate names List.Find returns the first match.
    currentHint = hints.Find(x => x.name == hintName);
    if (currentHint == null)
    {
      Debug.LogWarning("Can't find hint '" + hintName + "'.");
      return;
    }
    currentHint.Show(instant);

    if (keepShowing)
    {
      keepShowingHints.Add(currentHint);
    }
  }

  public void HideHint(string hintName, bool instant = false)
  {
    HintWidget hint = hints.Find(x => x.name == hintName);
    keepShowingHints.Remove(hint);
    hint.Hide(instant);
  }

  public void HideHints(bool instant = false, bool hideAll = true)
  {
    if (hideAll)
    {
      // With hideAll, every keep-showing hint is hidden and forgotten before the current hint is
      // considered.
      keepShowingHints.ForEach(x => x.Hide(instant));
      keepShowingHints.Clear();
    }

    if (currentHint == null)
    {
      return;
    }
    if (keepShowingHints.Contains(currentHint))
    {
      return;
    }

    currentHint.Hide(instant);
  }

  #endregion // Public Methods

  // OVERRIDE METHODS

  #region Override

  protected override void OnInitialize()
  {
    // Passing true includes inactive children, since each widget deactivates itself in its own
    // Awake.
    hints = new List<HintWidget>(GetComponentsInChildren<HintWidget>(true));
  }

  protected override void OnShow()
  {
    gameObject.SetActive(true);
  }

  protected override void OnHide()
  {
    gameObject.SetActive(false);

    // Only the current hint is hidden here; keep-showing hints keep their state.
    if (currentHint != null)
    {
      currentHint.Hide(true);
    }
  }

  protected override void Update()
  {
    base.Update();

    // Update the hint widgets;
    diveHint.transform.position = PlaneInputScreen.Instance.GetDiveHintPosition();
    pullUpHint.transform.position = PlaneInputScreen.Instance.GetPullUpHintPosition();
    throttleHint.transform.position = PlaneInputScreen.Instance.GetAccelerateHintPosition();
    flushHint.transform.position = PlaneInputScreen.Instance.GetFlushHintPosition();
  }

  #endregion // OVERRIDE METHODS

  // PRIVATE MEMBERS

  #region Private Members

  [Header("Game Button Hints")]
  [SerializeField]
  private Transform diveHint = null;

  [SerializeField]
  private Transform pullUpHint = null;

  [SerializeField]
  private Transform flushHint = null;

  [SerializeField]
  private Transform throttleHint = null;

  private List<HintWidget> hints;
  private HintWidget currentHint;
  private readonly List<HintWidget> keepShowingHints = new List<HintWidget>();

  #endregion // Private Members
}
