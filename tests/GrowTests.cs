/*
 * xUnit facts on planting and growth: each builds a level with Run.Level, plays timed touch lines
 * through Run.Until and checks GameState.Instance.trees, the zone's seed count, branch depths,
 * fruit and the player's score. A planting drag starts below the ground and must pass the surface,
 * which breaks at y 0.5, before its release plants a tree. Some tests set fields such as seeds,
 * maxBranches or goalFruitScore directly between steps to reach a case quickly. One test compares
 * the printed output of two runs of the same script, which must come out identical.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GrowTests
{
    [Fact]
    public void ADragOutOfTheGroundPlantsATreeThatGrowsItsDepthsAndBlooms()
    {
        Level level = Run.Level();
        // Planting one tree spends a seed, leaving 1 of the 2 the level starts with; the release
        // test below, which plants nothing, still has 2.
        Run.Until(level, 2, Run.Plant(1, 0));
        Tree tree = Assert.Single(GameState.Instance.trees);
        Assert.Equal(1, level.zone.seeds);
        Run.Until(level, 31);
        // By 31 s some branch has reached the tree's maxDepth, and the player's score equals the
        // fruit on this single tree.
        Assert.True(Run.Branches(tree).Max(b => b.depth) >= tree.maxDepth);
        Assert.True(tree.currentFruitTotal > 0);
        Assert.Equal(tree.currentFruitTotal, level.player.fruitScore);
        // Fruit may hang only on minibranches or on branches of depth 5 or 6.
        Assert.All(Run.Branches(tree).Where(b => b.myFruit.Count > 0), b => Assert.True(b.IsOnMinibranch() || (b.depth >= 5 && b.depth <= 6)));
        // Every branch must have built a mesh of more than 4 vertices, more than a single quad.
        Assert.All(Run.Branches(tree), b => Assert.True(b.visual.GetComponent<MeshFilter>().mesh.vertexCount > 4));
    }

    [Fact]
    public void AReleaseToTheRightLeansTheTreeAndItsArrowRight()
    {
        float[] meanTipX = new float[2], arrowLean = new float[2];
        for (int i = 0; i < 2; i++)
        {
            Level level = Run.Level();
            // The two runs differ only in Plant's last argument, 0 and then 1.5; the first three
            // lines play before the arrow check and the rest after it.
            string[] plant = Run.Plant(1, 0, -0.2f, i * 1.5f);
            Run.Until(level, 1.5f, plant.Take(3).ToArray());
            Transform arrow = GameGUI.Instance.treenglishEffect;
            Assert.True(arrow.gameObject.activeSelf);
            // A lower signed z angle means the arrow is turned further clockwise, that is, leaning
            // right.
            arrowLean[i] = Mathf.DeltaAngle(0, arrow.eulerAngles.z);
            Run.Until(level, 12, plant.Skip(3).ToArray());
            Assert.False(arrow.gameObject.activeSelf);
            meanTipX[i] = Run.AllBranches().Average(b => b.GetEndPos().x);
        }
        Assert.True(arrowLean[1] < arrowLean[0]);
        // The average tip x of the second tree must lie more than 0.5 right of the first tree's.
        Assert.True(meanTipX[1] > meanTipX[0] + 0.5f);
    }

    [Fact]
    public void AReleaseBeforeBreakingThroughPlantsNothing()
    {
        Level level = Run.Level();
        // The drag ends at y 0.2, below the 0.5 at which the surface breaks, so releasing it
        // plants nothing and both seeds remain.
        Run.Until(level, 4, "1 down 0 0 -0.2", "1.2 move 0 0 0.2", "1.4 up 0 0 0.2");
        Assert.Empty(GameState.Instance.trees);
        Assert.Equal(2, level.zone.seeds);
    }

    [Fact]
    public void PlantingWithNoSeedLeftReplacesTheOldestTreeAndItsSeedReturns()
    {
        Level level = Run.Level();
        // Two plantings use up both seeds by 12.6.
        Run.Until(level, 12.6f, Run.Plant(1, -1).Concat(Run.Plant(2, 1)).ToArray());
        Tree first = GameState.Instance.trees[0];
        TreeBranch[] firstBranches = first.branches.Values.ToArray();
        Fruit[] firstFlowers = firstBranches.SelectMany(b => b.myFruit).ToArray();
        Assert.NotEmpty(firstFlowers);
        Assert.Equal(0, level.zone.seeds);
        // The third drag reaches y 1 but is still held at 13.7; by then the oldest tree, its
        // branches and its flowers are gone, the score is summed over the remaining trees and its
        // seed is back.
        Run.Until(level, 13.7f, "12.6 down 0 0 -0.2", "12.8 move 0 0 0.4", "13 move 0 0 1");
        Assert.DoesNotContain(first, GameState.Instance.trees);
        Assert.All(firstBranches, b => Assert.False(b.gameObject.activeSelf));
        Assert.All(firstFlowers, f => Assert.False(f.gameObject.activeSelf));
        Assert.Equal(GameState.Instance.trees.Sum(t => t.currentFruitTotal), level.player.fruitScore);
        Assert.Equal(1, level.zone.seeds);
        // Releasing at 13.7 plants the new tree and spends the returned seed.
        Run.Until(level, 14, "13.7 up 0 0 1");
        Assert.Equal(0, level.zone.seeds);
    }

    [Fact]
    public void ATreeOnANodeGrowsOutwardAtTheAngleOfTheTouch()
    {
        Level level = Run.Level();
        // A rightward drag from (3.9, 1.5) to (4.8, 1.5) near the tree node; the tree lands on the
        // node's circle, uses its only seed, and its trunk points within about 26 degrees of right
        // (cosine over 0.9).
        Run.Until(level, 12, "1 down 0 3.9 1.5", "1.2 move 0 4.3 1.5", "1.4 move 0 4.8 1.5", "1.6 up 0 4.8 1.5");
        Tree tree = Assert.Single(GameState.Instance.trees);
        Vector2 node = level.treeNode.transform.position;
        Assert.Equal(level.treeNode.radius, Vector2.Distance(tree.transform.position, node), 2);
        Assert.Equal(0, level.treeNode.seeds);
        Assert.True(Vector2.Dot(tree.trunkBranch.containerTransform.up, Vector2.right) > 0.9f);
        // No branch tip may end within the node's radius.
        Assert.All(Run.Branches(tree), b => Assert.True(Vector2.Distance(b.GetEndPos(), node) > level.treeNode.radius));
    }

    [Fact]
    public void TheSameScriptPrintsTheSameRunTwice()
    {
        string[] script = Run.Plant(1, 0.5f).Concat(Run.Swipe(9, -2, 2, 2, 2.5f)).Append("14 end").ToArray();
        // Two fresh levels given the same script must print the same text.
        Assert.Equal(Run.Script(Run.Level(), script), Run.Script(Run.Level(), script));
    }

    [Fact]
    public void ATreeTallerThanThirteenUnitsUnlocksTheTallTreeAchievement()
    {
        // Social.reported is static and keeps its entries from earlier tests, so it is cleared
        // first.
        Social.reported.Clear();
        Level level = Run.Level();
        // With the ceiling off and every branch length fixed at 3 over the curve's range 0 to 1,
        // the tree can pass 13 units and report 100 for tall_tree.
        level.ceiling.gameObject.SetActive(false);
        level.gameState.perChapterTreeParms[0].branchParms.branchLengths = AnimationCurve.Constant(0, 1, 3);
        Run.Until(level, 20, Run.Plant(1, 0));
        Assert.Equal(100, Social.reported["tall_tree"]);
    }

    [Fact]
    public void TheSurfaceBreaksHalfAUnitAboveItAndOnlyAboveIt()
    {
        Level level = Run.Level();
        // The check is inclusive at 0.5: y 0.49 does not break through, y 0.5 does, and a point
        // below ground does not.
        Assert.False(level.zone.CheckBrokeThroughSurface(new Vector2(0, 0.49f)));
        Assert.True(level.zone.CheckBrokeThroughSurface(new Vector2(1, 0.5f)));
        Assert.False(level.zone.CheckBrokeThroughSurface(new Vector2(0, -0.8f)));
    }

    [Fact]
    public void AZoneTakesSeedsOnlyOnItsGroundAndWhileItHasSeedsOrATreeToReplace()
    {
        Level level = Run.Level();
        Run.Until(level, 0.1f);
        Assert.True(level.zone.CanPlant(new Vector2(0, -0.2f)));
        Assert.False(level.zone.CanPlant(new Vector2(0, 0.2f)));
        // With no seeds and no tree yet, nothing can be replaced, so CanPlant is false and even a
        // drag up to y 1 plants nothing.
        level.zone.seeds = 0;
        Assert.False(level.zone.CanPlant(new Vector2(0, -0.2f)));
        Run.Until(level, 4, "1 down 0 0 -0.2", "1.2 move 0 0 0.4", "1.4 move 0 0 1", "1.6 up 0 0 1");
        Assert.Empty(GameState.Instance.trees);
    }

    [Fact]
    public void ATreeStopsBranchingAtItsCap()
    {
        Level level = Run.Level();
        Run.Until(level, 2, Run.Plant(1, 0));
        // maxBranches is lowered after planting, and the tree must stop at exactly 10 branches.
        GameState.Instance.trees[0].maxBranches = 10;
        Run.Until(level, 20);
        Assert.Equal(10, GameState.Instance.trees[0].branches.Count);
    }

    [Fact]
    public void ADecayedTreeGivesItsSeedBack()
    {
        Level level = Run.Level();
        Run.Until(level, 6, Run.Plant(1, 0));
        // Decay with no argument and Decay(0) each remove their tree within two seconds and return
        // its seed, so the count is back at 2 both times.
        GameState.Instance.trees[0].Decay();
        Run.Until(level, 8);
        Assert.Empty(GameState.Instance.trees);
        Assert.Equal(2, level.zone.seeds);
        Run.Until(level, 14, Run.Plant(9, 0));
        GameState.Instance.trees[0].Decay(0);
        Run.Until(level, 15);
        Assert.Empty(GameState.Instance.trees);
        Assert.Equal(2, level.zone.seeds);
    }

    [Fact]
    public void ReachingTheGoalHoldsTheScoreAgainstLossesUntilTheWinRegisters()
    {
        Level level = Run.Level();
        Run.Until(level, 0.1f);
        // Once the score reaches goalFruitScore, a loss of 1 is ignored, and the win registers by
        // the next step at 0.2.
        level.player.UpdateFruitScore(level.levelState.goalFruitScore);
        level.player.UpdateFruitScore(-1);
        Assert.Equal(level.levelState.goalFruitScore, level.player.fruitScore);
        Run.Until(level, 0.2f);
        Assert.True(level.levelState.HasWonLevel());
    }

    [Fact]
    public void WithNoStarsToFeedTheWonFlowersPetalsShrinkAwayWhereTheyAre()
    {
        Level level = Run.Level();
        // With no stars score and a goal of only 3, the level is won by 14.7; the flowers present
        // then must have every petal scaled to zero by 20.5.
        level.levelState.starsScore = null;
        level.levelState.goalFruitScore = 3;
        Run.Until(level, 14.7f, Run.Plant(1, 0));
        Assert.True(level.levelState.HasWonLevel());
        Fruit[] blown = GameState.Instance.fruit.ToArray();
        Assert.NotEmpty(blown);
        Run.Until(level, 20.5f);
        Assert.All(blown, f => Assert.All(f.petals, p => Assert.Equal(Vector3.zero, p.transform.localScale)));
    }
}
