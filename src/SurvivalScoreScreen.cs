/*
 * Results screen for a survival run. On show it submits the score as a highscore, grants
 * experience and a coin reward, and counts the score up from zero. The continue button or the
 * Submit input raises OnContinue.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class SurvivalScoreScreen : AbstractScreen<SurvivalScoreScreen>
{
  #region Exposed Fields

  [Header("References")]
  [SerializeField]
  private AnimatedIntText scoreText;

  [SerializeField]
  private AnimatedWidget newHighscoreWidget;

  [SerializeField]
  private CoinRewardWidget coinRewardWidget;

  [SerializeField]
  private AnimatedWidget coinRewardAnimatedWidget;

  [SerializeField]
  private AnimatedButton continueButton;

  #endregion

  #region Public Events

  public event Action OnContinue;

  #endregion

  #region High Level Interface

  public CoinRewardWidget CoinRewardWidget { get { return coinRewardWidget; } }

  protected override void OnInitialize()
  {

  }

  protected override void OnShow()
  {
    int score = LevelRunData.Instance.SurvivalPoints;

    bool isNewHighscore = Persistence.SubmitSurvivalHighscore(score);    

    // Rounded up. Example: score 125, factor 0.1 and bonus factor 1.5 give 18.75, so 19 coins.
    int coinReward = Mathf.CeilToInt(score * SingletonMonoBehaviour<SurvivalPointsManager>.Instance.PointsToCoinsFactor * Monetization.Instance.GetExperienceLevelCoinRewardBonusFactor());

    // Dispatch transactions
    int earnedExperience = Experience.CalculateExperience(Experience.RunType.Survival, false);
    Experience.AddExperience(earnedExperience);

    TopBarScreen.Instance.Show();
    // Rewards show at once if the callback already came delayed, otherwise one second later.
    TopBarScreen.Instance.TweenExperience(isCallbackDelayed =>
    {
      if (isCallbackDelayed)
      {
        RewardScreen.ShowRewardsIfNeeded();
      }
      else
      {
        CoroutineHelper.Delay(1, () => RewardScreen.ShowRewardsIfNeeded());
      }
    });

    if (newHighscoreWidget != null)
    {
      newHighscoreWidget.Hide(true);
      if (isNewHighscore)
      {
        // The highscore badge appears once the score count-up's tween duration has passed.
        CoroutineHelper.Delay(scoreText.TweenDuration, () => newHighscoreWidget.Show(false), true, false);
      }
    }

    continueButton.OnClick += OnContinueButtonClicked;

    gameObject.SetActive(true);

    // Coins are granted by this transaction now; the widget is reset to the same amount only after
    // its show delay.
    Transaction transaction = new Transaction(TransactionName.PLAY_SURVIVAL, 0, coinReward);
    transaction.Process(TransactionType.REWARD);

    CoroutineHelper.Delay(coinRewardAnimatedWidget.ShowDelay, () =>
    {
      coinRewardWidget.Reset(coinReward, Analytics.ScreenCategory.SURVIVAL);
      coinRewardWidget.AutoDoubleIfNeeded();
    });

    // Hard-setting 0 first makes the assignment below animate from zero rather than from the last
    // value.
    scoreText.HardSetValue(0);
    scoreText.Value = score;
  }

  protected override void OnHide()
  {
    gameObject.SetActive(false);
    continueButton.OnClick -= OnContinueButtonClicked;
  }

  protected override void Update()
  {
    base.Update();

    // Submit acts like a click on the continue button.
    if (Input.GetButtonDown("Submit"))
      OnContinueButtonClicked();
  }

  #endregion

  #region Utilities

  private void OnContinueButtonClicked()
  {
    OnContinue?.Invoke();
  }

  #endregion
}
