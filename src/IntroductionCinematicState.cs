/*
 * Plays the intro cinematic from a loaded prefab and moves to introduction gameplay, marked as
 * shown, when it ends or is skipped. The skip screen appears only once the introduction quest is
 * complete, or in the editor. Regaining focus restarts the cinematic from a fresh instance.
 * Deactivation destroys the instance, unloads the prefab and forces a garbage collection.
 */
using System;

using UnityEngine;

public class IntroductionCinematicState : AbstractState {
    [SerializeField]
    private PrefabReference cinematicPrefabReference;
    private Cinematic cinematic;
    
    protected override void OnActivate() {
        Analytics.Service. DispatchUIScreenOpened(Analytics.ScreenCategory.GENERAL, Analytics.ScreenName.INTRO);

        cinematic = Instantiate(cinematicPrefabReference.Load<Cinematic>());

        // The cinematic starts one frame after its instance is created.
        CoroutineHelper.DelayFrame(() => {
            cinematic.StartCinematic(OnCinematicDone);
            if(Persistence.IsQuestCompleted(Quest.CompleteIntroduction) || Application.isEditor) {
                SkipCinematicScreen.Instance.Show();
                SkipCinematicScreen.Instance.OnSkipRequest += OnScreenSkipRequest;
            }
        });

        GameEventListener.Instance.OnGameFocusChanged += OnGameFocusChanged;
    }

    protected override void OnDeactivate() {
        SkipCinematicScreen.Instance.OnSkipRequest -= OnScreenSkipRequest;
        GameEventListener.Instance.OnGameFocusChanged -= OnGameFocusChanged;

        SkipCinematicScreen.Instance.Hide(false);

        Destroy(cinematic.gameObject);
        cinematicPrefabReference.Unload();
        GC.Collect();
    }

    protected override void OnActiveUpdate() {}

    private void OnGameFocusChanged(bool focus) {
        // Only regaining focus acts here; losing it does nothing.
        if(focus == false) return;

        // Aborts with false, resets the skip screen and swaps in a new instance that restarts a
        // frame later; the skip subscription made at activation stays in place.
        cinematic.AbortCinematic(false);
        SkipCinematicScreen.Instance.Reset();

        Destroy(cinematic.gameObject);
        GC.Collect();
        cinematic = Instantiate(cinematicPrefabReference.Load<Cinematic>());

        CoroutineHelper.DelayFrame(() => {
            cinematic.StartCinematic(OnCinematicDone);
        });
    }

    private void OnScreenSkipRequest() {
        Analytics.Service. DispatchUICinematicSkip();

        cinematic.AbortCinematic();
        // A skip and a natural end lead to the same gameplay state data.
        fsm.GotoState<IntroductionGameplayState, IntroductionGameplayState.StateData>(new IntroductionGameplayState.StateData(isCinematicShowed: true, isRetry : false));
    }

    private void OnCinematicDone() {
        fsm.GotoState<IntroductionGameplayState, IntroductionGameplayState.StateData>(new IntroductionGameplayState.StateData(isCinematicShowed: true, isRetry : false));
    }
}
