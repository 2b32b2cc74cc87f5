using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static PlayerRun;

/// <summary>The game server's jobs (sign-in, competitive, leaderboards), from the player's start.
/// The server's stand-in answers as a reachable server with no other players.</summary>
public class ServerJobTests
{
    [Fact]
    public void ACompetitiveMatchGoesFromTheMenuThroughRegisterAndThreeSoloRoundsToPromotion() => InFreshGame(() =>
    {
        ToMenu("Competitor");
        Screen<MenuScreen>().Button("competitiveButton").Press();
        Frames(60);
        var register = Screen<RegisterScreen>();
        register.Button("submitButton").Press();
        Assert.Equal("Your name needs at least 3 characters", Text(register, "displayNameWarningText"));
        Assert.False(Shows(register.Button("continueButton")));
        Register("Ace");
        Until("CompetitiveStartState");
        Assert.Equal("Ace", Persistence.DisplayName);
        // The server's time is this machine's.
        Assert.Equal(DateTime.Now.ToString("MMMM yyy") + " season", Text(Screen<CompetitiveStartScreen>(), "currentSeasonText"));

        Screen<CompetitiveStartScreen>().Button("leagueButton").Press();
        Until("CompetitiveLeaguesState");
        Assert.True(Screen<CompetitiveLeaguesScreen>().IsShowing);
        Back();
        Until("CompetitiveStartState");
        Screen<CompetitiveStartScreen>().Button("careerButton").Press();
        Until("CompetitiveCareerState");
        Assert.Equal(DateTime.Now.ToString("MMMM yyy"), Text(Screen<CompetitiveCareerScreen>(), "monthText"));
        Back();
        Until("CompetitiveStartState");
        // Opened again, the career holds one league widget.
        Screen<CompetitiveStartScreen>().Button("careerButton").Press();
        Until("CompetitiveCareerState");
        Assert.Single(Screen<CompetitiveCareerScreen>().GetComponentsInChildren<CompetitiveLeagueWidget>(true));
        Back();
        Until("CompetitiveStartState");

        PressStart();
        Until("CompetitiveSearchingState");
        Assert.True(Screen<CompetitiveSearchingScreen>().IsShowing);
        // No opponent: the match is the solo run, three rounds.
        int coins = Persistence.Coins;
        Round();
        // A plane not owned, viewed from the run start, goes to plane select and back to this
        // round's end, which grants the round's experience only once.
        int experience = Persistence.ExperienceInLevel;
        LevelJobTests.StartWithAPlaneNotOwned();
        ((System.Collections.Generic.List<AnimatedButton>)Screen<AlertScreen>().Get("mainButtons")).First(Shows).Press();
        Until("PlaneSelectState");
        Back();
        Until("CompetitiveRoundEndState");
        Frames(60);
        Assert.Equal(experience, Persistence.ExperienceInLevel);
        PressStart();
        Round();
        PressStart();
        Round();
        var roundEnd = Screen<CompetitiveRoundEndScreen>();
        Assert.True(roundEnd.IsShowing);
        Assert.True(((GameObject)roundEnd.Get("matchResultWinVisual")).activeSelf);
        roundEnd.Button("tapToContinueButton").Press();
        Until("CompetitivePromotionState");
        Frames(60);
        // A won solo match earns a star in the Bronze league and the win's coins.
        var promotion = Screen<CompetitivePromotionScreen>();
        Assert.Equal(1, Persistence.CompetitiveLeagueStars);
        Assert.Equal("Star earned!", Text(promotion, "bigChangeText"));
        Assert.Equal("Bronze league", Text(promotion, "leagueTitleText"));
        Assert.Equal(coins + 10, Persistence.Coins);
        promotion.Button("tapToContinueButton").Press();
        Until("CompetitiveStartState");

        // A forfeit after the next match's first round is sent with that round.
        PressStart();
        Round();
        Back();
        Screen<AlertScreen>().Button("otherButton").Press();
        Until("CompetitivePromotionState");
        Assert.Equal(0, DeltaDNA.DDNA.Instance.RecordedEvents.Single(e => e.Key == "matchForfeit").Value["matchRound"]);
        AssertClean();
    });

    // A round as a finger flies it: the throttle, every fire splashed, the finish, the round end.
    static void Round()
    {
        Until("CompetitiveGameplayState");
        Frames(60);
        Input.SetButton("Accelerate", true);
        Frames(30);
        LevelJobTests.FlushAndFinish();
        Input.SetButton("Accelerate", false);
        Until("CompetitiveRoundEndState");
        Frames(60);
    }

    [Fact]
    public void ARegisteredNameSurvivesASecondStart()
    {
        InFreshGame(() =>
        {
            ToMenu("Competitor");
            Screen<MenuScreen>().Button("competitiveButton").Press();
            Register("Ace");
            Until("CompetitiveStartState");
        });
        InFreshGame(() =>
        {
            ToMenu(Again);
            Assert.Equal("Ace", Persistence.DisplayName);
            Screen<MenuScreen>().Button("competitiveButton").Press();
            Until("CompetitiveStartState");
            Assert.False(Screen<RegisterScreen>().IsShowing);
            AssertClean();
        });
    }

    [Fact]
    public void ARenameInTheProfileIsKept() => InFreshGame(() =>
    {
        ToMenu("Returning");
        Screen<ProfileScreen>().Button("titleButton").Press();
        Until("ProfileEditState");
        ((AnimatedButton)Screen<ProfileScreen>().ProfileWidget.Get("editUsernameButton").Get("button")).Press();
        Shown((TMP_InputField)Screen<RegisterScreen>().Get("displayNameInputField")).text = "Maverick";
        Screen<RegisterScreen>().Button("submitButton").Press();
        Frames(60);
        Assert.Equal("rename-success", ((VisualStateMachine)Screen<RegisterScreen>().Get("visualStateMachine")).CurrentStateId);
        Screen<RegisterScreen>().Button("continueButton").Press();
        Assert.Equal("Maverick", Persistence.DisplayName);
        AssertClean();
    });

}
