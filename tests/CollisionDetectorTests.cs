/*
 * Checks that CaveOpeningTrigger raises OnPlaneEnter only for colliders on the Plane layer. It
 * fires once when the first plane part enters, and fires again only after every plane part has
 * left and one comes back.
 */
using UnityEngine;
using Xunit;

public class CollisionDetectorTests : EngineTest
{
    static Collider2D PlanePart(string layer)
    {
        var collider = Make<BoxCollider2D>("plane part");
        collider.gameObject.layer = LayerMask.NameToLayer(layer);
        return collider;
    }

    [Fact]
    public void CaveOpeningHearsThePlaneOnceUntilItHasLeft()
    {
        var opening = Make<CaveOpeningTrigger>("cave opening");
        var trigger = opening.gameObject.AddComponent<BoxCollider2D>();
        int enters = 0;
        opening.OnPlaneEnter += () => enters++;
        Collider2D wing = PlanePart("Plane"), body = PlanePart("Plane"), water = PlanePart("Water");

        // A collider on the Water layer is not a plane part, so nothing is raised.
        Physics2D.FireTriggerEnter(trigger, water);
        Assert.Equal(0, enters);

        Physics2D.FireTriggerEnter(trigger, wing);
        Physics2D.FireTriggerEnter(trigger, body);
        // The body enters while the wing is still inside, so the count stays at one.
        Assert.Equal(1, enters);

        Physics2D.FireTriggerExit(trigger, wing);
        Physics2D.FireTriggerEnter(trigger, wing);
        // The wing leaves and returns while the body is still inside, so this is not a new entry.
        Assert.Equal(1, enters);

        Physics2D.FireTriggerExit(trigger, wing);
        Physics2D.FireTriggerExit(trigger, body);
        Physics2D.FireTriggerEnter(trigger, body);
        // Both parts have left, so the body's return is a fresh entry.
        Assert.Equal(2, enters);
    }
}
