/// <summary>
/// Starts the game by playing the transition, then opening the title state once the introduction
/// quest is complete, or else the introduction gameplay with the cinematic not yet shown.
/// </summary>
public class GameFSM : AbstractFSM {
    public void StartupGame() {
        Transition.Instance.Play(null, true);

        if (Persistence.IsQuestCompleted(Quest.CompleteIntroduction)) {
            LoadingScreen.Instance.Hide(false);
            GotoState<EnterState>();
        } else {
            GotoState<IntroductionGameplayState, IntroductionGameplayState.StateData>(new IntroductionGameplayState.StateData(isCinematicShowed: false, isRetry: false));
        }
    }
}
