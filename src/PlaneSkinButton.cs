/*
 * Represents one clickable skin swatch. Initialize binds a skin, colours the swatch, sets the lock
 * icon and registers the new-reward badge. SetState switches between the idle and displayed edges.
 * Clicks are forwarded through OnClicked with the bound skin. Awake subscribes to the button and
 * OnDestroy unsubscribes.
 */
using System;
using UnityEngine;

public class PlaneSkinButton : MonoBehaviour
{
    public enum State
    {
        Idle,
        Displayed,
    }

    #region Events

    public event Action<PlaneSkin> OnClicked;

    #endregion

    #region Exposed

    public AnimatedWidget AnimatedWidget => animatedWidget;

    [Header("References")]
    [SerializeField] private AnimatedWidget animatedWidget;
    [SerializeField] private AnimatedButton animatedButton;
    [SerializeField] private ImageColorAnimation colorImage;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private NewRewardWidget newReward;

    [Space]
    [SerializeField] private GameObject edgeIdle;
    [SerializeField] private GameObject edgePreviewed;

    #endregion

    #region Accessors

    public PlaneSkin Skin { get; private set; }

    #endregion

    #region Methods Public

    public void Initialize(PlaneSkin skin)
    {
        Skin = skin;

        colorImage.SetGradient(skin.Color);

        UpdateLock();

        newReward.AddReward(skin, true);
    }

    public void SetState(State state)
    {
        // The two edge objects are toggled as opposites, so exactly one is active for either
        // state.
        edgeIdle.SetActive(state == State.Idle);
        edgePreviewed.SetActive(state == State.Displayed);
    }

    public void UpdateLock()
    {
        // The lock icon is read fresh on every call, so callers invoke this again after a
        // purchase.
        lockIcon.SetActive(!RewardHelper.IsUnlocked(Skin));
    }

    #endregion

    #region Main

    private void Awake()
    {
        animatedButton.OnClick += OnButtonClicked;
    }

    private void OnDestroy()
    {
        // Uses Unity's overloaded null check, because the referenced button may already be
        // destroyed during teardown.
        if (animatedButton != null)
        {
            animatedButton.OnClick -= OnButtonClicked;
        }
    }

    #endregion

    #region Event Handling

    private void OnButtonClicked()
    {
        OnClicked?.Invoke(Skin);
    }

    #endregion
}
