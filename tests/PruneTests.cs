/*
 * Drives whole rounds of the level through the script runner in Run and checks the results through
 * GameState.Instance, the level's player, its level state and the objects in the scene. Each test
 * first builds a fresh level. It then plants at time 1 with touch 0 and swipes with touch 1, and
 * runs the clock to a set time before asserting on cuts, flowers, score, reserve and camera. The
 * win test points the prefs at its own file and points them back at the end, so the finished-game
 * flag it sets does not leak into the other tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PruneTests
{
    [Fact]
    public void ASwipeAcrossTheTrunkCutsTheTreeAndSignalsTheSwitch()
    {
        Level level = Run.Level();
        // The first swipe runs high, at y 7, and is asserted to leave the cut count at 0. The
        // later swipe at y 0.5 is the one that cuts.
        Run.Until(level, 13.5f, Run.Plant(1, 0).Concat(Run.Swipe(13, -2, 7, 2, 7)).ToArray());
        Tree tree = GameState.Instance.trees[0];
        int branches = Run.Branches(tree).Count(), flowers = tree.currentFruitTotal;
        Assert.Equal(0, level.player.GetNumCuts());
        Assert.True(flowers > 0);
        Run.Until(level, 14, Run.Swipe(13.5f, -1, 0.5f, 1, 0.5f));
        Assert.True(branches > 0);
        Assert.Empty(Run.Branches(tree));
        Assert.Equal(0, tree.currentFruitTotal);
        Assert.Equal(0, level.player.fruitScore);
        Assert.Equal(1, level.player.GetNumCuts());
        // DeltaAngle brings the stored Euler angle into the signed range, so a stored 345 compares
        // as -15.
        Assert.Equal(-15, Mathf.DeltaAngle(0, level.leverSwitch.lever.localEulerAngles.z), 0);
    }

    [Fact]
    public void AfterACutOfAYoungTreeTheRegrowingBranchesBearReserveFlowers()
    {
        Level level = Run.Level();
        Run.Until(level, 20, Run.Plant(1, 0).Concat(Run.Swipe(6, -1, 1.5f, -0.2f, 1.5f)).ToArray());
        Assert.Equal(1, level.player.GetNumCuts());
        Assert.Contains(Run.AllBranches().SelectMany(b => b.myFruit), f => f.IsReserve());
    }

    [Fact]
    public void CutFlowersFlyToTheReserveFlowersThatTakeTheirPlace()
    {
        Level level = Run.Level();
        Run.Until(level, 14.2f, Run.Plant(1, 0).Concat(Run.Swipe(14, -3, 3.3f, 3, 3.3f)).ToArray());
        int flying = 0;
        // Twenty steps of 0.1 s cover two seconds; the peak count of live redistribution effects
        // is kept, because they are gone again by the end.
        for (int i = 0; i < 20; i++)
        {
            Run.Until(level, Time.time + 0.1f);
            flying = Mathf.Max(flying, Object.FindObjectsOfType<FruitRedistEffect>().Length);
        }
        Assert.True(flying > 0);
        Assert.Empty(Object.FindObjectsOfType<FruitRedistEffect>());
        Fruit reserve = Run.AllBranches().SelectMany(b => b.myFruit).First(f => f.IsReserve());
        // Reserve flowers are told apart by petals whose blue channel is above their red one.
        Assert.All(reserve.petals, p => Assert.True(p.color.b > p.color.r));
    }

    [Fact]
    public void ReachingTheGoalWinsBlinksTheFlowersBlowsThemToTheStarsAndPlaysTheOutro()
    {
        // A separate prefs file keeps this test's won state apart from the default file the other
        // tests share.
        Run.FreshPrefs("garden-tests-won.txt");
        Level level = Run.Level();
        Assert.False(GameState.Instance.HasFinishedGame());
        Run.Until(level, 12, Run.Plant(1, 0));
        // The test polls in 0.1 s steps rather than using a fixed time, so it does not depend on
        // exactly when the score reaches the goal.
        while (!level.levelState.HasWonLevel())
        {
            Run.Until(level, Time.time + 0.1f);
        }
        Assert.Equal(60, level.player.fruitScore);
        Fruit[] flowers = Run.AllBranches().SelectMany(b => b.myFruit).ToArray();
        float[] scales = flowers.Select(f => f.transform.localScale.x).ToArray();
        Run.Until(level, Time.time + 0.7f);
        // Zip with no selector pairs each flower with its own earlier scale; at least one flower
        // must have grown by more than 30% within 0.7 s.
        Assert.Contains(flowers.Zip(scales), p => p.First.transform.localScale.x > p.Second * 1.3f);
        Run.Until(level, Time.time + 8);
        Assert.True(level.starsScore.stars.Sum(s => s.petals) > 0);
        Assert.True(level.camera.orthographicSize > 8);
        Assert.True(GameState.Instance.HasFinishedGame());
        // Building a new level must keep the finished flag, so it is read back from the prefs file
        // and not from the discarded level.
        Run.Level();
        Assert.True(GameState.Instance.HasFinishedGame());
        Run.FreshPrefs("garden-tests.txt");
    }

    [Fact]
    public void WithEverySeedUsedAndEveryTreeCutTheLevelIsLostAndTheCameraGoesHome()
    {
        Level level = Run.Level();
        // Touch 0 plants twice, then drags from (0, 3.9) to (0, 4.8) in the lines written out
        // here; the swipe at time 6 then cuts low.
        string[] script = Run.Plant(1, -1).Concat(Run.Plant(2, 1)).Concat(new[] { "3 down 0 3.9 1.5", "3.2 move 0 4.3 1.5", "3.4 move 0 4.8 1.5", "3.6 up 0 4.8 1.5" })
            .Concat(Run.Swipe(6, -2, 0.3f, 2, 0.3f)).ToArray();
        Run.Until(level, 7, script);
        Assert.False(level.levelState.lostLevel);
        // A vertical swipe at x 4.7 from y 1 to 2 is the cut that leaves no tree and no seed.
        Run.Until(level, 14, Run.Swipe(7, 4.7f, 1, 4.7f, 2));
        Assert.True(level.levelState.lostLevel);
        Assert.Equal(0, level.zone.seeds + level.treeNode.seeds);
        Assert.Equal(2, level.camera.transform.position.y, 1);
        Assert.Equal(3.5f, level.camera.orthographicSize, 1);
    }

    [Fact]
    public void TheScoreAndTheReserveStayAtOrAboveZero()
    {
        Level level = Run.Level();
        Run.Until(level, 2, Run.Plant(1, 0));
        // The score is asserted to be 0 after subtracting 3, so a drop below zero is clamped.
        level.player.UpdateFruitScore(-3);
        Assert.Equal(0, level.player.fruitScore);
        Tree tree = GameState.Instance.trees[0];
        // Adding -5 leaves nothing to remove, yet after adding 1, removing 3 still reports success
        // and empties the reserve.
        tree.FruitReserveAdd(-5);
        Assert.False(tree.FruitReserveRemove(1));
        tree.FruitReserveAdd(1);
        Assert.True(tree.FruitReserveRemove(3));
        Assert.False(tree.FruitInReserve());
    }

    [Fact]
    public void ALostFlowerIsCountedOnce()
    {
        Level level = Run.Level();
        Run.Until(level, 13.5f, Run.Plant(1, 0));
        // Growth is stopped so that no new flowers change the score between the snapshot and the
        // assertion.
        GameState.Instance.trees[0].StopGrowth();
        Fruit[] flowers = Run.AllBranches().SelectMany(b => b.myFruit).ToArray();
        int score = level.player.fruitScore;
        flowers[0].Lose();
        flowers[0].Lose();
        flowers[1].Infect();
        // The run moves on to time 14 after the infection and before the infected flower is lost;
        // the final drop must be exactly 2 for the three Lose calls on two flowers.
        Run.Until(level, 14);
        flowers[1].Lose();
        Assert.Equal(score - 2, level.player.fruitScore);
    }

    [Fact]
    public void TheLevelIsWonOnlyAtTheGoal()
    {
        Level level = Run.Level();
        Run.Until(level, 1);
        // The score is set directly to one below the goal, and the next update must not report a
        // win.
        level.player.fruitScore = level.levelState.goalFruitScore - 1;
        Run.Until(level, 2);
        Assert.False(level.levelState.HasWonLevel());
        level.player.UpdateFruitScore(1);
        Run.Until(level, 3);
        Assert.True(level.levelState.HasWonLevel());
    }

    [Fact]
    public void ALostTreeLosesTheLevelOnlyWithNoSeedLeft()
    {
        Level level = Run.Level();
        // After the single planted tree has been cut, that tree counts as lost while the level is
        // asserted not lost.
        Run.Until(level, 8, Run.Plant(1, 0).Concat(Run.Swipe(6, -1, 0.3f, 1, 0.3f)).ToArray());
        Assert.True(GameState.Instance.trees[0].IsTreeLost());
        Assert.False(level.levelState.lostLevel);
    }
}
