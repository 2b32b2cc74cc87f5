/*
 * Base behaviour for UI screens that share one show/hide protocol. Show and Hide set IsShowing,
 * report to ScreenShowRecorder, switch the GraphicRaycaster so only a showing screen takes input,
 * and then call the subclass hooks OnShow and OnHide. Awake runs OnInitialize once while the
 * object is briefly active and then leaves the screen inactive and non-interactive.
 * DeactivateAfterAnimatedHide lets a subclass play its widgets' hide animations and deactivate the
 * object once the longest of them ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractScreen : MonoBehaviour
{
   protected abstract void OnInitialize();
   protected abstract void OnShow();
   protected abstract void OnHide();

   public bool IsShowing { get; protected set; }
   /// <summary>
   /// Seconds since the last Show, reset there and added to in Update with unscaled time, so a
   /// changed Time.timeScale does not affect it.
   /// </summary>
   protected float timeShown;

   private GraphicRaycaster raycaster;
   /// <summary>
   /// Pending deactivation started by DeactivateAfterAnimatedHide. Both Show and Hide stop it, so a
   /// screen shown again during its hide animation is not switched off later.
   /// </summary>
   private Coroutine hideRoutine;

   public void Show()
   {
      Show(Analytics.ScreenCategory.NONE, Analytics.ScreenName.NONE);
   }

   public void Show(Analytics.ScreenCategory screenCategory, Analytics.ScreenName screenName,
      Action overrideDispatchAction = null)
   {
      // Repeated Show calls are ignored, so the dispatch and OnShow run once per showing.
      if (IsShowing)
         return;

      IsShowing = true;

      ScreenShowRecorder.DispatchScreenShow(this, screenCategory, screenName, overrideDispatchAction);

      CoroutineHelper.Stop(hideRoutine);
      SetInteractable(true);

      timeShown = 0;

      OnShow();
   }

   public void Hide(bool instant = false)
   {
      IsShowing = false;

      CoroutineHelper.Stop(hideRoutine);
      SetInteractable(false);

      ScreenShowRecorder.DispatchScreenHide(this);

      // The instant path goes through OnHideInstant, which calls OnHide unless a subclass
      // overrides it.
      if(instant)
         OnHideInstant();
      else
         OnHide();
   }

   public virtual bool IsPopup()
   {
      return false;
   }

   protected virtual bool GetAnalyticsData(out Analytics.ScreenCategory screenCatergory,
      out Analytics.ScreenName screenName)
   {
      screenCatergory = Analytics.ScreenCategory.NONE;
      screenName = Analytics.ScreenName.NONE;

      return false;
   }

   protected virtual void Awake()
   {
      // OnInitialize runs while the object is active; deactivating it afterwards makes every
      // screen start hidden.
      gameObject.SetActive(true);
      OnInitialize();
      gameObject.SetActive(false);

      raycaster = GetComponent<GraphicRaycaster>();

      // Input stays off until Show; SetInteractable does nothing when the object has no
      // GraphicRaycaster.
      SetInteractable(false);
   }

   protected virtual void Update()
   {
      timeShown += Time.unscaledDeltaTime;
   }

   protected void DeactivateAfterAnimatedHide(Action onDone = null)
   {
      // The wait is the largest HideDelay plus HideDuration: widgets with 0.2+0.3 and 0.1+0.5 give
      // 0.6 seconds, and no widgets give 0.
      float duration = 0;

      foreach (AnimatedWidget widget in GetAllAnimatedWidgets())
      {
         duration = Math.Max(duration, widget.HideDelay + widget.HideDuration);
         widget.Hide(false);
      }

      hideRoutine = CoroutineHelper.Delay(duration, () => {
         gameObject.SetActive(false);
         IsShowing = false;
         SetInteractable(false);

         if (onDone != null)
            onDone();
      });
   }

   protected virtual void OnHideInstant()
   {
      OnHide();
   }

   private List<AnimatedWidget> GetAllAnimatedWidgets()
   {
      // Passing true includes inactive children; widgets flagged PreventAutoShow are then removed,
      // so they are neither hidden nor counted in the wait.
      List<AnimatedWidget> animatedWidgets = new List<AnimatedWidget>(GetComponentsInChildren<AnimatedWidget>(true));

      animatedWidgets.RemoveAll(x => x.PreventAutoShow);

      return animatedWidgets;
   }

   private void SetInteractable(bool interactable)
   {
      if (raycaster == null)
         return;

      raycaster.enabled = interactable;
   }
}
