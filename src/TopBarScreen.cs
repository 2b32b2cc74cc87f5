/*
 * Runs the top bar with the fuel, coin and experience counters, info tooltips and shop buttons.
 * Shop buttons are shown only while at least one shop listener is registered and no suppression id
 * is held. A shop click goes to the most recently added listener, along with the page to open.
 * Info tooltips are exclusive, and an overlay button closes them. Fuel is refreshed every frame,
 * while coin gains are animated through TweenCoins.
 */
using System.Collections.Generic;
using UnityEngine;

public class TopBarScreen : AbstractScreen<TopBarScreen>
{
	[Header("References")]
	[SerializeField] private ExperienceWidget experienceWidget;
	
	[SerializeField] private AnimatedIntText fuelText;

	[SerializeField] private List<GameObject> limitedFuelVisuals;
	[SerializeField] private List<GameObject> unlimitedFuelVisuals;
	
	[Space]
	[SerializeField] private AnimatedIntText coinsText;
	
	[Space]
	[SerializeField] private BurstContainer coinBurstContainer;
	
	[Space]
	[SerializeField] private AnimatedButton overlayButton;

	[Space]
	[SerializeField] private AnimatedButton experienceInfoButton;
	[SerializeField] private AnimatedWidget experienceInfoTooltip;
	[SerializeField] private Transform experienceProgressionFiller;
	
	[Space]
	[SerializeField] private AnimatedButton coinInfoButton;
	[SerializeField] private AnimatedWidget coinInfoTooltip;
	[SerializeField] private AnimatedButton coinShopButton;
	
	[Space]
	[SerializeField] private AnimatedButton fuelInfoButton;
	[SerializeField] private AnimatedWidget fuelInfoTooltip;
	[SerializeField] private AnimatedButton fuelShopButton;
	
	[Space]
	[SerializeField] private List<GameObject> shopButtonVisuals;

	[Header("Settings")] 
	[SerializeField] private float subtractDuration;

	private readonly List<AnimatedWidget> infoTooltips = new List<AnimatedWidget>();
	/// <summary>
	/// Works as a stack: only the last entry receives shop clicks, so a newer listener takes over
	/// until it is removed.
	/// </summary>
	private readonly List<System.Action<ShopScreen.PageIndex>> onShopCallbacks = new List<System.Action<ShopScreen.PageIndex>>();
	/// <summary>
	/// Any id held here keeps the shop buttons hidden, whatever listeners exist.
	/// </summary>
	private readonly List<string> suppressShopIds = new List<string>();

	public float SubtractDuration => subtractDuration;

	public void AddShopListener(System.Action<ShopScreen.PageIndex> onShop)
	{
		onShopCallbacks.Add(onShop);
		
		if (suppressShopIds.Count == 0)
		{
			SetShopButtonsVisibility(true);
		}
	}

	public void RemoveShopListener(System.Action<ShopScreen.PageIndex> onShop)
	{
		onShopCallbacks.Remove(onShop);
		
		if (onShopCallbacks.Count == 0)
		{
			SetShopButtonsVisibility(false);
		}
	}

	public void SuppressShop(string suppressId)
	{
		suppressShopIds.AddDistinct(suppressId);
		
		SetShopButtonsVisibility(false);
	}

	public void UnsuppressShop(string suppressId)
	{
		// Buttons come back only when this call removed the last id and a listener exists. For
		// example, with "a" and "b" held, removing "a" leaves them hidden, and removing "b" then
		// shows them. Removing an id that was never added changes nothing.
		var countBefore = suppressShopIds.Count;
	
		suppressShopIds.Remove(suppressId);
		
		var countAfter = suppressShopIds.Count;
		
		if (countBefore > 0 && countAfter == 0 && onShopCallbacks.Count > 0)
		{
			SetShopButtonsVisibility(true);
		}
	}

	public void UpdateFuelMax()
	{
		// The suffix is "/" plus the maximum, so a maximum of 5 gives "/5".
		fuelText.Postfix = "/" + Monetization.Instance.GetMaxFuel();

		var isFuelUnlimited = Monetization.Instance.HasUnlimitedFuel();
		
		limitedFuelVisuals.ForEach(x => x.SetActive(!isFuelUnlimited));
		unlimitedFuelVisuals.ForEach(x => x.SetActive(isFuelUnlimited));
	}
	
	public void TweenExperience(System.Action<bool> onDone)
	{
		experienceWidget.TweenExperience(onDone);
	}
		
	public void TweenCoins()
	{
		coinsText.Value = Persistence.Coins;
	}
	
	public void TweenCoins(Vector3 startPosition)
	{
		if (coinsText.Value == Persistence.Coins)
		{
			return;
		}
		
		var deltaCoins = Persistence.Coins - coinsText.Value;
		
		// Small gains burst one coin each, and larger ones burst half, rounded up. A gain of 6
		// bursts 6 coins, and a gain of 25 bursts 13.
		var burstCoins = deltaCoins < 10 ? deltaCoins : Mathf.CeilToInt(deltaCoins * 0.5f);
		
		coinBurstContainer.Tween(startPosition, burstCoins);
		
		// Animate the value after bursting has finished
		CoroutineHelper.Delay(coinBurstContainer.TotalTweenDuration, () =>
		{
			coinsText.Value = Persistence.Coins;
		});
	}

	protected override void OnInitialize()
	{
		// Coins start at the stored value without animation, and shop buttons stay hidden until a
		// listener is added.
		coinsText.HardSetValue(Persistence.Coins);
		
		shopButtonVisuals.ForEach(x => x.SetActive(false));
		
		infoTooltips.Add(experienceInfoTooltip);
		infoTooltips.Add(fuelInfoTooltip);
		infoTooltips.Add(coinInfoTooltip);
	}

	protected override void OnShow()
	{
		gameObject.SetActive(true);
		
		UpdateFuelMax();
		// Fuel is hard-set from a forced read on show; Update then feeds it the unforced value
		// each frame.
		fuelText.HardSetValue(GetCurrentFuel(true));
        ShowInfoTooltip(null, true);

        experienceInfoButton.OnClickDirect += OnExperienceInfoButtonClicked;
        coinInfoButton.OnClickDirect += OnCoinInfoButtonClicked;
        fuelInfoButton.OnClickDirect += OnFuelInfoButtonClicked;
        overlayButton.OnClickDirect += OnOverlayButtonClicked;
        
        coinShopButton.OnClick += OnCoinShopButtonClicked;
        fuelShopButton.OnClick += OnFuelShopButtonClicked;
	}

	protected override void OnHide()
	{
		DeactivateAfterAnimatedHide();
		
        experienceWidget.StopTween();
        
        experienceInfoButton.OnClickDirect -= OnExperienceInfoButtonClicked;
        coinInfoButton.OnClickDirect -= OnCoinInfoButtonClicked;
        fuelInfoButton.OnClickDirect -= OnFuelInfoButtonClicked;
        overlayButton.OnClickDirect -= OnOverlayButtonClicked;

        coinShopButton.OnClick -= OnCoinShopButtonClicked;
        fuelShopButton.OnClick -= OnFuelShopButtonClicked;
        
		overlayButton.gameObject.SetActive(false);
	}

	protected override void Update()
	{
		base.Update();

		fuelText.Value = GetCurrentFuel(false);

		// Coin drops show at once, while rises are left to TweenCoins so they can follow the
		// burst.
		if (Persistence.Coins < coinsText.Value)
		{
			coinsText.Value = Persistence.Coins;
		}
	}

	private void OnExperienceInfoButtonClicked()
    {
        // The filler's x scale is set to the level progress fraction just before the tooltip
        // opens.
        experienceProgressionFiller.localScale = new Vector3(Persistence.ExperienceLevelProgress, 1, 1);
	    
        ShowInfoTooltip(experienceInfoTooltip);
    }

    private void OnCoinInfoButtonClicked()
    {
        ShowInfoTooltip(coinInfoTooltip);
    }

    private void OnFuelInfoButtonClicked()
    {
        ShowInfoTooltip(fuelInfoTooltip);
    }

    private void OnOverlayButtonClicked()
    {
        ShowInfoTooltip(null);
    }

    private void OnCoinShopButtonClicked()
    {
        DispatchShopClickedCallback(ShopScreen.PageIndex.Coins);
    }

    private void OnFuelShopButtonClicked()
    {
        DispatchShopClickedCallback(ShopScreen.PageIndex.Perks);
    }
    
    private void DispatchShopClickedCallback(ShopScreen.PageIndex pageIndex)
    {
        ShowInfoTooltip(null);
        
        // Null callbacks are purged before picking the last one, so a null entry cannot take the
        // click.
        onShopCallbacks.RemoveAll(x => x == null);

        if (onShopCallbacks.Count == 0)
        {
            return;
        }

        onShopCallbacks.GetLast().Invoke(pageIndex);
    }

    private void SetShopButtonsVisibility(bool visible)
    {
	    shopButtonVisuals.ForEach(x => x.gameObject.SetActive(visible));
    }
    
	private int GetCurrentFuel(bool forceUpdate)
	{
		return Mathf.FloorToInt(Persistence.GetFuel(forceUpdate));
	}

    /// <summary>
    /// Passing null hides every tooltip; the overlay button is active only while a tooltip is open,
    /// so tapping it closes that tooltip.
    /// </summary>
    private void ShowInfoTooltip(AnimatedWidget tooltipToShow, bool instant = false)
    {
	    foreach (var tooltip in infoTooltips)
		{
			if (tooltip == tooltipToShow)
			{
				tooltip.Show(instant);
				
				continue;
			}
			
			tooltip.Hide(instant);
		}

		overlayButton.gameObject.SetActive(tooltipToShow != null);
	}
}
