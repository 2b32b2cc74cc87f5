using System;

/// <summary>
/// Base for popups: screens shown on top of another screen that the back button or key closes.
/// While shown, a popup holds the newest BackScreen listener, so back closes the popup before
/// anything beneath it.
/// </summary>
public abstract class AbstractPopup<T> : AbstractScreen<T> where T : AbstractPopup<T>
{
   /// <summary>
   /// Raised after the popup was closed by back. Subscribers are dropped on every hide, so callers
   /// subscribe again after each Show, and a popup closed by one of its own buttons never raises it.
   /// </summary>
   public event Action OnBack;

   /// <summary>
   /// ScreenShowRecorder reports a popup in front of the screen beneath it.
   /// </summary>
   public override bool IsPopup()
   {
      return true;
   }

   protected override void OnShow()
   {
      BackScreen backScreen = AbstractScreen<BackScreen>.Instance;

      if (backScreen != null)
         backScreen.AddListener(OnBackPressed);
   }

   protected override void OnHide()
   {
      BackScreen backScreen = AbstractScreen<BackScreen>.Instance;

      if (backScreen != null)
         backScreen.RemoveListener(OnBackPressed);

      OnBack = null;
   }

   /// <summary>
   /// The subscribers are taken before Hide clears them; the popup is hidden before they run, so a
   /// screen they open is not covered by it.
   /// </summary>
   private void OnBackPressed()
   {
      Action onBack = OnBack;

      Hide();

      if (onBack != null)
         onBack();
   }
}
