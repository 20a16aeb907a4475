/*
 * Checks the geometry and component helpers in Util and related extensions with small hand-worked
 * cases: segment crossings, segment and circle contact, clamping to a segment, distance to a
 * segment, perpendicular vectors, wrapped angle clamping, angle to vector conversion and the
 * re-lookup of a cached component after it is destroyed.
 */
using UnityEngine;
using Xunit;

public class UtilTests
{
    [Fact]
    public void SegmentsIntersectOnlyWhereTheyCross()
    {
        Vector2 at = Vector2.zero;
        Assert.True(Util.LineIntersection(new Vector2(0, 0), new Vector2(2, 2), new Vector2(0, 2), new Vector2(2, 0), ref at));
        Assert.Equal(new Vector2(1, 1), at);
        // The first segment stops at (1, 1) before reaching the second, and the last pair is
        // parallel, so both report no crossing.
        Assert.False(Util.LineIntersection(new Vector2(0, 0), new Vector2(1, 1), new Vector2(0, 2), new Vector2(2, 0.5f), ref at));
        Assert.False(Util.LineIntersection(new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 1), new Vector2(2, 1), ref at));
        Assert.True(Util.LineIntersectsCircle(new Vector2(-2, 0), new Vector2(2, 0), new Vector2(0, 0.5f), 0.6f));
        // The circle centre is 0.5 from the line in the first case (inside the 0.6 radius) and 1
        // in the second. In the third, the segment ends 1 short of the centre.
        Assert.False(Util.LineIntersectsCircle(new Vector2(-2, 0), new Vector2(2, 0), new Vector2(0, 1), 0.6f));
        Assert.False(Util.LineIntersectsCircle(new Vector2(-2, 0), new Vector2(-1, 0), new Vector2(0, 0), 0.6f));
    }

    [Fact]
    public void PointsClampAndMeasureToASegmentAndItsEnds()
    {
        var line = new Vector4(0, 0, 4, 0);
        // Points project onto the segment from (0, 0) to (4, 0), and points beyond it clamp to the
        // nearer end.
        Assert.Equal(new Vector2(1, 0), Util.ClampToLine(new Vector2(1, 3), line));
        Assert.Equal(new Vector2(0, 0), Util.ClampToLine(new Vector2(-1, 3), line));
        Assert.Equal(new Vector2(4, 0), Util.ClampToLine(new Vector2(5, -3), line));
        Assert.Equal(3, Util.DistToLine(new Vector2(0, 0), new Vector2(4, 0), new Vector2(2, 3)), 4);
        // (7, 4) lies past the end (4, 0), so the distance is measured to that end: the square
        // root of 9 + 16, which is 5.
        Assert.Equal(5, Util.DistToLine(new Vector2(0, 0), new Vector2(4, 0), new Vector2(7, 4)), 4);
        // By default (0, 2) turns to the left into (-1, 0); passing false gives the right-hand (1,
        // 0).
        Assert.Equal(new Vector2(-1, 0), new Vector2(0, 2).PerpindicularUnitVector());
        Assert.Equal(new Vector2(1, 0), new Vector2(0, 2).PerpindicularUnitVector(false));
    }

    [Fact]
    public void AnglesClampIntoTheirRangeAcrossZero()
    {
        Assert.Equal(10, Util.ClampAngle(10, -30, 30));
        Assert.Equal(30, Util.ClampAngle(50, -30, 30));
        // A result below zero comes back wrapped into 0 to 360: -50 clamps to -30 and returns as
        // 330, and -100 returns as 260.
        Assert.Equal(330, Util.ClampAngle(-50, -30, 30));
        Assert.Equal(10, Util.ClampAngle(5, 10, 80));
        Assert.Equal(260, Util.ClampAngle(-100, -170, -10));
    }

    [Fact]
    public void AnAngleInDegreesTurnsIntoAUnitVectorAlignedToTheTopOrNot()
    {
        // Aligned to the top, 90 degrees points along -x; unaligned, the same angle is measured
        // from +x and gives up.
        Assert.True(Util.AngleToUnitVector(90) == new Vector3(-1, 0, 0));
        Assert.True(Util.AngleToUnitVector(90, false) == Vector3.up);
    }

    [Fact]
    public void ACachedComponentIsLookedUpAgainOnceDestroyed()
    {
        // Engine state is reset first so that objects from earlier tests do not affect the lookup.
        Engine.Reset();
        var go = new GameObject("Holder");
        Star star = go.AddComponent<Star>();
        SpriteRenderer first = go.AddComponent<SpriteRenderer>();
        Assert.Same(first, star.spriteRenderer);
        // After the first renderer is destroyed, the property must find the newly added one
        // instead of returning the stale cached reference.
        Object.Destroy(first);
        SpriteRenderer second = go.AddComponent<SpriteRenderer>();
        Assert.Same(second, star.spriteRenderer);
    }
}
