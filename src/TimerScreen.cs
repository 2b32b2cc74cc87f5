/*
 * Displays the running level time each frame together with the time medal it currently earns, or a
 * title in their place. It can also swap the timer for an overview listing the gold, silver and
 * bronze target durations. Medals appear only after Initialize has supplied a challenge; before
 * that only the time updates.
 */
using TMPro;
using UnityEngine;

public class TimerScreen : AbstractScreen<TimerScreen>
{
    [Header("References")]
    [SerializeField] private TimerWidget timerWidget;
    
    [SerializeField] private AnimatedWidget timer;
    [SerializeField] private TimeMedalWidget timeMedalWidget;
    
    [SerializeField] private GameObject timerTextWithMedal;
    [SerializeField] private GameObject timerTextWithoutMedal;
    [SerializeField] private GameObject titleTextContainer;
    
    [Space]
    [SerializeField] private AnimatedWidget overview;
    [SerializeField] private TextMeshProUGUI overviewDurationTextGold;
    [SerializeField] private TextMeshProUGUI overviewDurationTextSilver;
    [SerializeField] private TextMeshProUGUI overviewDurationTextBronze;
    
    [SerializeField] private TextMeshProUGUI titleText;
    
    private ITimeChallenge timeChallenge;
    
    public void Initialize(ITimeChallenge timeChallenge, bool showMedal, string titleText = null)
    {
        this.timeChallenge = timeChallenge;
        
        // Forcing the medal update makes the widget show the medal for zero time, even if the same
        // medal was set during an earlier run.
        SetWidgetTime(0, true);
        
        TextMeshProHelper.SetLocalizedText(overviewDurationTextGold, StringHelper.GetTimerText(timeChallenge.GetMedalDuration(TimeMedal.Gold)));
        TextMeshProHelper.SetLocalizedText(overviewDurationTextSilver, StringHelper.GetTimerText(timeChallenge.GetMedalDuration(TimeMedal.Silver)));
        TextMeshProHelper.SetLocalizedText(overviewDurationTextBronze, StringHelper.GetTimerText(timeChallenge.GetMedalDuration(TimeMedal.Bronze)));

        // Starts with the timer visible and the overview hidden.
        HideOverview(true);

        SetTitleVisible(!string.IsNullOrEmpty(titleText), showMedal);
        TextMeshProHelper.SetLocalizedText(this.titleText, titleText);
    }

    /// <summary>
    /// A visible title hides the medal and both timer texts. Otherwise the timer text matching
    /// showMedal is shown, with the medal only when showMedal is true.
    /// </summary>
    public void SetTitleVisible(bool visible, bool showMedal)
    {
        timeMedalWidget.gameObject.SetActive(!visible && showMedal);
        
        timerTextWithMedal.SetActive(!visible && showMedal);
        timerTextWithoutMedal.SetActive(!visible && !showMedal);
        titleTextContainer.SetActive(visible);
    }

    public void ShowOverview(bool instant)
    {
        timer.Hide(instant);
        overview.Show(instant);
    }

    public void HideOverview(bool instant)
    {
        timer.Show(instant);
        overview.Hide(instant);
    }
    
    protected override void OnInitialize()
    {
    }

    protected override void OnShow()
    {
        gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        gameObject.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();
        
        // Reads the run duration from LevelRunData on every frame while the screen updates.
        SetWidgetTime(LevelRunData.Instance.RunDuration, false);
    }

    private void SetWidgetTime(float time, bool forceUpdateMedal)
    {
        timerWidget.SetTime(time);
            
        // Without a challenge there are no medal thresholds, so only the time is written.
        if (timeChallenge != null)
        {
            var medal = timeChallenge.GetTimeMedal(time, true);
        
            timeMedalWidget.SetMedal(medal, forceUpdateMedal);   
        }
    }
}
