/*
 * Draws one mission slot on the missions screen: the mission's title, info, coin reward and
 * progress, plus skip, collect and double-reward buttons that raise events carrying this widget.
 * While the slot is empty, Update polls the respawn timer and starts a mission when the timer runs
 * out. Initialize must run before UpdateState, because both read Slot.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class MissionSlotWidget : MonoBehaviour
{
    /// <summary>
    /// Each event passes the widget itself, so one handler can serve every slot and still reach its
    /// Slot and coin position.
    /// </summary>
    public event Action<MissionSlotWidget> OnSkip;
    public event Action<MissionSlotWidget> OnCollect;
    public event Action<MissionSlotWidget> OnDoubleReward;

    public MissionSlot Slot { get; private set; }
    public Vector3 CoinCollectLocation => coinCollectLocator.position;

    [Header("References")]
    [SerializeField] private GameObject missionVisuals;
    [Space]
    [SerializeField] private LocalizedTextProUI titleText;
    [SerializeField] private LocalizedTextProUI infoText;
    [SerializeField] private AnimatedIntText coinRewardText;
    [Space]
    [SerializeField] private TextMeshProUGUI progressText;
    [SerializeField] private Transform progressBar;
    [SerializeField] private AnimatedButton skipButton;
    [Space] 
    [SerializeField] private GameObject collectWithMultiplyVisuals;
    [SerializeField] private GameObject collectWithoutMultiplyVisuals;
    [SerializeField] private List<AnimatedButton> collectButtons;
    [SerializeField] private AnimatedButton multiplyButton;
    [Space]
    [SerializeField] private Transform coinCollectLocator;
    [SerializeField] private NewMissionWidget newMissionWidget;
    [Space]
    [SerializeField] private List<AnimatedWidget> animatedPopInWidgets;

    /// <summary>
    /// Cached by UpdateState. While it is true, Update skips the respawn polling.
    /// </summary>
    private bool hasMission;

    /// <summary>
    /// Handlers are added here and never removed. This matches widgets that are destroyed rather
    /// than reused.
    /// </summary>
    public void Initialize(MissionSlot slot)
    {
        Slot = slot;

        skipButton.OnClick += OnSkipButtonClicked;
        collectButtons.ForEach(x => x.OnClick += OnCollectButtonClicked);
        multiplyButton.OnClick += OnMultiplyButtonClicked;

        newMissionWidget.SetSlot(slot);
    }

    public void UpdateState(bool isRespawnForced = false)
    {
        hasMission = Slot.IsActive;
        missionVisuals.SetActive(hasMission);

        if (!hasMission)
        {
            return;
        }

        MissionType missionType = Slot.MissionType;

        titleText.LocalizedText.Keyword = missionType.Title.Keyword;
        // The info text is a callback, so it follows whatever mission the slot holds when the text
        // is translated. It returns an empty string if the slot has since gone inactive.
        infoText.LocalizedText.SetDynamicTranslation(() => !Slot.IsActive ? string.Empty : Slot.MissionType.GetTranslatedInfo());
        coinRewardText.HardSetValue(missionType.CoinReward);
        
        // The base reward is set directly first. If the reward is doubled, the value is then set
        // again through Value, for example from 50 to 100.
        if (Slot.IsRewardDoubled)
        {
            coinRewardText.Value = missionType.CoinReward * 2;
        }
        
        progressText.SetLocalizedText(Slot.GetProgressText(Slot.Progress));
        progressBar.localScale = new Vector3(Slot.NormalizedProgress, 1, 1);

        bool isComplete = Slot.IsComplete;
        skipButton.gameObject.SetActive(!isComplete);

        bool isRewardDoubled = Slot.IsRewardDoubled;
        // An incomplete mission hides both collect groups. A completed one shows the double-reward
        // option until the reward has been doubled, and after that the plain collect option.
        collectWithMultiplyVisuals.SetActive(isComplete && !isRewardDoubled);
        collectWithoutMultiplyVisuals.SetActive(isComplete && isRewardDoubled);

        // Already-visited slots show their pop-in widgets with Show(true). New slots, or calls
        // with isRespawnForced, first reset each widget with Hide(true) and then call Show(false).
        if (Slot.IsVisited && !isRespawnForced)
        {
            animatedPopInWidgets.ForEach(x => x.Show(true));
        }
        else
        {
            foreach (var widget in animatedPopInWidgets)
            {
                widget.Hide(true);
                widget.Show(false);
            }
        }
        
        // The slot is marked visited one frame later, so only refreshes after that frame take the
        // visited branch.
        CoroutineHelper.DelayFrame(() =>
        {
            Slot.MarkVisited();
        });
    }

    private void Update()
    {
        if (Slot == null)
        {
            return;
        }

        if (hasMission)
        {
            return;
        }
        
        // wait until respawn time, then start a mission and refresh
        float secondsTillRespawn = Slot.GetSecondsTillRespawn();
        // When the respawn time reaches zero, missions are started and the state is refreshed. If
        // a slot now has a mission, hasMission becomes true and the polling stops.
        if (secondsTillRespawn <= 0)
        {
            MissionSlot.StartAnyIfNeeded();
            UpdateState();
        }
    }

    private void OnSkipButtonClicked()
    {
        OnSkip?.Invoke(this);
    }

    private void OnCollectButtonClicked()
    {
        OnCollect?.Invoke(this);
    }

    private void OnMultiplyButtonClicked()
    {
        OnDoubleReward?.Invoke(this);
    }
}
