/*
 * xUnit facts on how branches meet obstacles: a rock that branches avoid or break on, a wall that
 * reflects them, a ceiling they must stay under, a pebble and a zone's list of obstacles its trunk
 * ignores. The growth tests step the clock 0.1 s at a time to catch branches as they die or
 * reflect, then test the tips against each collider with OverlapPoint. The last two tests call
 * PruneUtil and the obstacle methods directly at fixed points whose expected results pin down
 * where each shape's edges lie.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ObstacleTests
{
    static bool Inside(Obstacle obstacle, TreeBranch branch)
    {
        return obstacle.GetComponent<Collider2D>().OverlapPoint(branch.GetEndPos());
    }

    [Fact]
    public void ATreeUnderTheRockTurnsAwayFromItAndBreaksWhereItReachesIt()
    {
        // Run 0 has no rock, run 1 an active rock the tree avoids, run 2 an active rock it does
        // not avoid; the arrays hold, per run, tips inside the rock at 25 s, dead branches, and
        // dead branches whose tips lie within 0.8 of the rock's centre.
        int[] inside = new int[3], broken = new int[3], touching = new int[3];
        for (int i = 0; i < 3; i++)
        {
            Level level = Run.Level();
            level.rock.gameObject.SetActive(i > 0);
            level.rock.shouldAvoid = i == 1;
            var dead = new HashSet<TreeBranch>();
            Run.Until(level, 2, Run.Plant(1, 1.4f));
            while (Time.time < 25)
            {
                Run.Until(level, Time.time + 0.1f);
                // Each dead branch is counted once, when first seen dead, and must have stopped
                // growing.
                foreach (TreeBranch b in GameState.Instance.trees[0].branches.Values.Where(b => b.IsDead() && !dead.Contains(b)))
                {
                    dead.Add(b);
                    Assert.False(b.currentlyGrowing);
                    touching[i] += Vector2.Distance(b.GetEndPos(), level.rock.transform.position) < 0.8f ? 1 : 0;
                }
            }
            inside[i] = Run.AllBranches().Count(b => Inside(level.rock, b));
            broken[i] = dead.Count;
        }
        // Without the rock some tips reach its area; with it, whether avoided or not, none do.
        // Nothing breaks without the rock, and more breaks when the rock is not avoided, some of
        // it right at the rock.
        Assert.True(inside[0] > 0);
        Assert.Equal(0, inside[1] + inside[2]);
        Assert.Equal(0, broken[0]);
        Assert.True(broken[2] > broken[1]);
        Assert.True(touching[2] > 0);
    }

    [Fact]
    public void NoTipPassesTheCeilingAndABranchGrowingIntoTheWallTurnsBack()
    {
        Level level = Run.Level();
        var reflected = new HashSet<TreeBranch>();
        Run.Until(level, 2, Run.Plant(1, -1));
        while (Time.time < 25)
        {
            Run.Until(level, Time.time + 0.1f);
            // Collects every branch that at any step reflects off the wall; the set must end
            // non-empty.
            reflected.UnionWith(Run.AllBranches().Where(b => b.GetReflectionObstacle() == level.wall));
        }
        Assert.NotEmpty(reflected);
        Assert.DoesNotContain(Run.AllBranches(), b => Inside(level.wall, b));
        // At the end no tip is inside the wall and every tip is below the ceiling's y.
        Assert.All(Run.AllBranches(), b => Assert.True(b.GetEndPos().y < level.ceiling.transform.position.y));
    }

    [Fact]
    public void TheRockFollowsTheFingerThatDragsItAndBreaksNothingUntilLetGo()
    {
        Level level = Run.Level();
        Run.Until(level, 13, Run.Plant(1, -0.5f));
        int branches = Run.AllBranches().Count();
        // Finger 1 goes down on the rock at (1.4, 3) and drags it to (-0.8, 2.6); with precision 1
        // the rock's distance from that point must round to 0.0, so stay under 0.05.
        Run.Until(level, 14.6f, "13 down 1 1.4 3", "13.5 move 1 0.5 2.5", "14 move 1 -0.5 2.5", "14.5 move 1 -0.8 2.6");
        Assert.Equal(0, Vector2.Distance(new Vector2(-0.8f, 2.6f), level.rock.transform.position), 1);
        Run.Until(level, 16);
        Assert.Single(GameState.Instance.trees);
        Assert.Equal(0, level.player.GetNumCuts());
        // While the finger holds the rock until 16, nothing is cut and no branch count is lost.
        Assert.True(Run.AllBranches().Count() >= branches);
        // Letting go ends the drag, and by 17 some branch of the tree is dead.
        Run.Until(level, 17, "16 up 1 -0.8 2.6");
        Assert.False(level.rock.GetComponent<RockNode>().isDragging);
        Assert.Contains(GameState.Instance.trees[0].branches.Values, b => b.IsDead());
    }

    [Fact]
    public void ATrunkGrowsThroughAnObstacleItsZoneIgnores()
    {
        for (int i = 0; i < 2; i++)
        {
            Level level = Run.Level();
            if (i == 1)
            {
                // Run 0 keeps the zone's list of obstacles its trunk ignores and run 1 empties it;
                // only run 0 may have a live trunk whose tip is above y 1 at 6 s.
                level.zone.obstaclesForTrunkToIgnore = new Obstacle[0];
            }
            Run.Until(level, 6, Run.Plant(1, 0));
            Tree tree = GameState.Instance.trees[0];
            Assert.Equal(i == 0, !tree.trunkBranch.IsDead() && tree.trunkBranch.GetEndPos().y > 1);
        }
    }

    [Fact]
    public void EachShapeTellsInsideFromOutside()
    {
        Level level = Run.Level();
        Run.Until(level, 3, Run.Plant(1, 0));
        TreeBranch trunk = GameState.Instance.trees[0].trunkBranch;
        float tip = trunk.GetEndPos().y;
        Collider2D rock = level.rock.GetComponent<Collider2D>(), wall = level.wall.GetComponent<Collider2D>(), pebble = level.pebble.GetComponent<Collider2D>();
        EdgeCollider2D ceiling = level.ceiling.GetComponent<EdgeCollider2D>();
        Assert.True(PruneUtil.IsInside(rock, new Vector2(1.4f, 3.4f)));
        Assert.False(PruneUtil.IsInside(rock, new Vector2(1.4f, 3.6f)));
        Assert.True(PruneUtil.IsInside(wall, new Vector2(-1.6f, 3.4f)));
        Assert.False(PruneUtil.IsInside(wall, new Vector2(-1.4f, 3.4f)));
        // The third argument works as a squared distance: the trunk tip is toPebble above y 0.5
        // and toCeiling below y 4.6, so 0.05 more counts as inside and 0.05 less does not; with a
        // tip at 2, that is 1.55² = 2.4025 against 1.45² = 2.1025.
        float toPebble = tip - 0.5f, toCeiling = 4.6f - tip;
        Assert.True(PruneUtil.IsInside(pebble, trunk, Mathf.Pow(toPebble + 0.05f, 2)));
        Assert.False(PruneUtil.IsInside(pebble, trunk, Mathf.Pow(toPebble - 0.05f, 2)));
        Assert.True(PruneUtil.IsInside(ceiling, trunk, Mathf.Pow(toCeiling + 0.05f, 2), false, ceiling.points));
        Assert.False(PruneUtil.IsInside(ceiling, trunk, Mathf.Pow(toCeiling - 0.05f, 2), false, ceiling.points));
        Bounds bounds = wall.bounds;
        // Bounds.Expand grows the size by its amount, so each side by half: 3.1 gives a 1.55
        // margin and the later -0.2 leaves 1.45, and the trunk must fall between the two around
        // the wall.
        bounds.Expand(2 * 1.55f);
        Assert.True(PruneUtil.IsInsideBounds(wall, trunk, bounds));
        bounds.Expand(-0.2f);
        Assert.False(PruneUtil.IsInsideBounds(wall, trunk, bounds));
    }

    [Fact]
    public void AvoidAndReflectVectorsPointAwayFromEachShape()
    {
        Level level = Run.Level();
        Run.Until(level, 0.1f);
        // A point right of the rock is pushed straight right; Assert.Equal compares these vectors
        // exactly through Equals.
        Assert.Equal(new Vector2(1, 0), level.rock.GetAvoidVector(new Vector2(2.4f, 3)).normalized);
        Assert.Equal(Vector2.right, level.wall.GetAvoidVector(new Vector2(-1.45f, 2)));
        // A point below the wall's bottom is pushed down, not sideways; the ceiling pushes down
        // below it at y 4 and up above it at y 5.
        Assert.Equal(-Vector2.up, level.wall.GetAvoidVector(new Vector2(-1.7f, 0.4f)));
        Assert.Equal(-Vector2.up, level.ceiling.GetAvoidVector(new Vector2(3, 4)));
        Assert.Equal(Vector2.up, level.ceiling.GetAvoidVector(new Vector2(3, 5)));
        // With the normal (1, 0) that the wall gives beside it, reflecting (-0.6, 0.8) gives
        // -2·(-0.6)·(1, 0) + (-0.6, 0.8) = (0.6, 0.8).
        Assert.Equal(new Vector3(0.6f, 0.8f, 0), level.wall.GetReflectVector(new Vector2(-1.45f, 2), new Vector3(-0.6f, 0.8f, 0)));
        // A point at y 3.8 is 0.3 from the rock, which fits a top edge at y 3.5, between the
        // inside point 3.4 and the outside point 3.6 above.
        Assert.Equal(0.3f, level.rock.GetDistance(new Vector2(1.4f, 3.8f)), 3);
    }
}
