/*
 * Shows the coins earned for flushing fires and lets the player double them by watching an ad,
 * unless automatic doubling already applies. Initialize stores the counts and picks the visual
 * state before OnShow writes the text, resets and sets the coin counter, and subscribes the
 * buttons. OnHide unsubscribes those buttons again.
 */
using UnityEngine;
using TMPro;
using System;

public class ReportRewardScreen : AbstractScreen<ReportRewardScreen> {
	[Header("References")]
	[SerializeField]
	private TextMeshProUGUI infoText = default;
	[SerializeField]
	private AnimatedIntText coinsText = default;
	[SerializeField]
	private AnimatedButton continueButton = default;
	[SerializeField]
	private Transform coinRewardLocator = default;
	[SerializeField]
	private AnimatedButton adButton = default;
	[Space]
    [SerializeField]
    private VisualStateMachine visualStateMachine = default;

    private int firesFlushed;

	public event Action OnContinue;

	public Vector3 CoinRewardPosition => coinRewardLocator.position;
	public int CoinReward { get; private set; }
	
	public void Initialize(int firesFlushed, int coinReward) {
		this.firesFlushed = firesFlushed;

		// With automatic doubling, a reward of 50 becomes 100 and the AutoDouble state is used
		// instead of the ad offer.
		if (Monetization.Instance.HasAutoDoubleCoins()) {
            CoinReward = coinReward * 2;
            visualStateMachine.SetState("AutoDouble", instant: false);
        } else {
            CoinReward = coinReward;
            visualStateMachine.SetState("AdDouble", instant: false);
        }
	}

    protected override void OnInitialize() {
		// Nothing to do
    }

	protected override void OnShow() {
		gameObject.SetActive(true);
		
		TextMeshProHelper.SetLocalizedText(infoText, Localization.GetTranslation("report-reward-fires-flushed-info", "fires", firesFlushed));

		// Reset to zero first, so the counter starts from 0 on every show rather than from its
		// last value.
		coinsText.HardSetValue(0);
		coinsText.Value = CoinReward;

		adButton.OnClick += OnAdButtonClicked;
		continueButton.OnClick += OnContinueButtonClicked;
	}

	protected override void OnHide() {
		adButton.OnClick -= OnAdButtonClicked;
		continueButton.OnClick -= OnContinueButtonClicked;
		
		DeactivateAfterAnimatedHide();
	}

	private void OnAdButtonClicked() {
		StateHelper.DoubleCoins(Analytics.ScreenCategory.GENERAL, () => {
			visualStateMachine.SetState("AdDoubleDone", instant: false);
			// Doubles the current reward, so CoinReward read afterwards includes the ad bonus.
			CoinReward = CoinReward * 2;
			coinsText.Value = CoinReward;
		}, AdPlacement.REPORT);
	}

	private void OnContinueButtonClicked() => OnContinue?.Invoke();
}
