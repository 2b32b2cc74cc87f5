/*
 * Popup shown when fuel runs out. It has a live countdown until the tank is full, an option to buy
 * unlimited fuel, and a rewarded ad that refuels at once. OnShow attaches the button handlers,
 * resets the refueled flag and enters the "out-of-fuel" visual state. While the screen is not yet
 * refueled, Update refreshes the texts each frame and switches to "refueled" when the countdown
 * ends. The ad path also uses the screen category set by Initialize for its placement name and its
 * analytics event.
 */
using UnityEngine;
using TMPro;

public class OutOfFuelScreen : AbstractPopup<OutOfFuelScreen>
{
    //-----
    // Consts
    private const string BACK_SCREEN_SUPPRESS_ID = "OutOfFuelScreen";

    //-----
    // Events
    //-----
    public event System.Action OnBuyUnlimitedFuel;
    public event System.Action OnContinue;

    //-----
    // Fields

    // References
    [Header("References")]
    [SerializeField] private AnimatedButton buyButton = null;
    [SerializeField] private AnimatedButton adButton = null;
    [SerializeField] private AnimatedButton continueButton = null;
    [Space, SerializeField] private TextMeshProUGUI waitText = null;
    [SerializeField] private TextMeshProUGUI buyText = null;

    [Space, SerializeField] private VisualStateMachine visualStateMachine = null;

    // State
    private bool showsRefueled = false;
    private Analytics.ScreenCategory screenCategory;

    //-----
    // Methods
    
    public void Initialize(Analytics.ScreenCategory screenCategory)
	{
        this.screenCategory = screenCategory;
	}

    // Other
    protected override void OnInitialize()
    {
        // Intentionally left empty.
    }

    protected override void OnShow()
    {
        base.OnShow();

        this.showsRefueled = false;

        this.adButton.OnClick += this.OnAdButtonClicked;
        this.buyButton.OnClick += this.OnBuyButtonClicked; ;
        this.continueButton.OnClick += this.OnContinueButtonClicked;

        gameObject.SetActive(true);

        this.visualStateMachine.SetState("out-of-fuel", false);

        this.UpdateTexts();
    }

    protected override void OnHide()
    {
        base.OnHide();

        DeactivateAfterAnimatedHide();

        this.adButton.OnClick -= this.OnAdButtonClicked;
        this.buyButton.OnClick -= this.OnBuyButtonClicked;
        this.continueButton.OnClick -= OnContinueButtonClicked;

        // Events are cleared on hide, so callers must subscribe again for each showing.
        this.OnBuyUnlimitedFuel = null;
        this.OnContinue = null;
    }

    private void OnAdButtonClicked()
	{
        // Back navigation is blocked while the ad loads and plays. It is lifted again on ad
        // failure or by the continue button, but not on ad success.
        AbstractScreen<BackScreen>.Instance.Suppress(BACK_SCREEN_SUPPRESS_ID);

        this.visualStateMachine.SetState("loading", false);

        CoroutineHelper.Delay(0.5f, () => 
        {
            // The placement name joins the placement and the category with an underscore; for
            // example, a category named X gives "REFUEL_X".
            string type = $"{AdPlacement.REFUEL.ToString()}_{screenCategory.ToString()}";
            Advertisement.PlayAd(AdType.Rewarded, type,
                () =>
                {
                    this.ShowRefueled();

                    ScreenShowRecorder.DispatchScreenShow(this, screenCategory, Analytics.ScreenName.REFUELED);

                    // Fuel is filled half a second after the refueled state appears, not at the
                    // moment the ad reward arrives.
                    CoroutineHelper.Delay(0.5f, () => Persistence.FillFuel());
                },
                (Advertisement.FailReason failReason) =>
                {
                    AbstractScreen<BackScreen>.Instance.Unsuppress(BACK_SCREEN_SUPPRESS_ID);

                    switch (failReason)
                    {
                        // A cancelled ad gets its own visual state; every other failure reason
                        // shows the generic failed state.
                        case Advertisement.FailReason.Cancelled:
                            this.visualStateMachine.SetState("cancelled", false);
                            break;
                        default:
                            this.visualStateMachine.SetState("failed", false);
                            break;
                    }
                });
        });
    }

    /// <summary>
    /// Both the ad reward and the countdown in Update can reach this method. The flag makes the
    /// state switch happen once per showing and stops Update from refreshing the countdown until
    /// OnShow resets it.
    /// </summary>
    private void ShowRefueled()
    {
        if (this.showsRefueled)
        {
            return;
        }

        this.showsRefueled = true;

        this.visualStateMachine.SetState("refueled", false);
    }

    protected override void Update()
    {
        base.Update();

        if (!this.showsRefueled)
        {
            this.UpdateTexts();

            // The remaining time is recomputed from the stored full-fuel time each frame; at zero
            // or below, the screen switches to refueled.
            float remainingTime = (float)(Persistence.TimeTillFullFuel - System.DateTime.Now).TotalSeconds;
            if (remainingTime <= 0)
            {
                this.ShowRefueled();
            }
        }
    }

    private void OnBuyButtonClicked()
    {
        // The callback is copied before Hide because OnHide sets the event to null; the copy is
        // then invoked after the popup hides.
        System.Action buyUnlimitedFuel = this.OnBuyUnlimitedFuel;

        this.Hide();

        if (buyUnlimitedFuel != null)
        {
            buyUnlimitedFuel();
        }
    }

    private void OnContinueButtonClicked()
	{
        // Lifts the back-screen block set by the ad path; this also runs when no ad was played.
        AbstractScreen<BackScreen>.Instance.Unsuppress(BACK_SCREEN_SUPPRESS_ID);

        System.Action continueCallback = this.OnContinue;

        this.Hide();

        if (continueCallback != null)
        {
            continueCallback();
        }
    }

    private void UpdateTexts()
    {
        float remainingTime = (float)(Persistence.TimeTillFullFuel - System.DateTime.Now).TotalSeconds;
        string countdownText = StringHelper.GetCountdownText(remainingTime);
        TextMeshProHelper.SetLocalizedText(this.waitText, Localization.GetTranslation("out-of-fuel-wait", "time", countdownText));
        // The unlimited-fuel price text is fetched and set again on every refresh, alongside the
        // countdown.
        this.buyText.text = Localization.GetTranslation(
            "out-of-fuel-buy-unlimited-info", "price", 
            InAppPurchases.GetLocalizedPrice(InAppPurchases.ProductID.unlimited_fuel_permanent));
    }
}
