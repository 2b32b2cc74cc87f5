using UnityEngine;
using Xunit;

public class SmoothTargetTests : EngineTest
{
    [Fact]
    public void PawnFollowsOnlyItsLastTargetOverFrames()
    {
        var first = Make<SmoothTarget>("first");
        var second = Make<SmoothTarget>("second");
        second.transform.position = new Vector3(10f, 0f, 0f);
        var pawn = new GameObject("pawn").transform;

        first.SetPawn(pawn);
        second.SetPawn(pawn);
        Engine.RunFrames(1, 0.02f);

        // easeFactor is 0, so the pawn snaps to the target that holds it.
        Assert.Equal(new Vector3(10f, 0f, 0f), pawn.position);
    }
}
