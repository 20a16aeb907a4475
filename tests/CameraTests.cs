/*
 * xUnit facts that build a level through Run.Level, play it forward with Run.Until or Run.Script
 * while feeding timed input lines, and check the camera's position, orthographic size and
 * background scale at chosen moments. Each input line reads as a time, an event word such as down,
 * move, up, mouse or click, then a finger number and coordinates, or only coordinates for mouse
 * and click. TwoFingers builds the six lines of a two-finger gesture. Times are absolute seconds
 * from the level's start, and Time.time is read back as the clock the script has reached. The link
 * test swaps the console writer and restores it in a finally block, while the win test changes the
 * prefs file and sets it back only on its last line.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Both fingers go down at time, move to their targets 0.2 s later and lift 0.4 s after time,
    /// each at its target; TwoFingers(9, ...) gives lines at 9, 9.2 and 9.4.
    /// </summary>
    static string[] TwoFingers(float time, Vector2 from0, Vector2 from1, Vector2 to0, Vector2 to1)
    {
        return new[]
        {
            time + " down 0 " + from0.x + " " + from0.y, time + " down 1 " + from1.x + " " + from1.y,
            (time + 0.2f) + " move 0 " + to0.x + " " + to0.y, (time + 0.2f) + " move 1 " + to1.x + " " + to1.y,
            (time + 0.4f) + " up 0 " + to0.x + " " + to0.y, (time + 0.4f) + " up 1 " + to1.x + " " + to1.y,
        };
    }

    [Fact]
    public void LevelRunsTenSecondsAndTheIntroEndsAtTheDefaultView()
    {
        Level level = Run.Level();
        Run.Script(level);
        // Run.Script with no lines still plays the level and leaves the clock at 10 s, by which
        // point the intro has to end at height 2 and size 3.5.
        Assert.Equal(10, Time.time, 2);
        Assert.Equal(2, level.camera.transform.position.y, 2);
        Assert.Equal(3.5f, level.camera.orthographicSize, 2);
        Assert.Equal(CameraController.DEFAULT_BG_SIZE, level.levelState.background.localScale.y, 3);
    }

    [Fact]
    public void TheSmartCamKeepsAGrowingTreesTopInView()
    {
        Level level = Run.Level();
        Run.Until(level, 15, Run.Plant(1, 0));
        Assert.True(level.camera.orthographicSize > 3.5f);
        // The highest branch tip must sit below the top edge of the view, which is the camera's y
        // plus its orthographic size, half the view's height.
        Assert.True(Run.AllBranches().Max(b => b.GetEndPos().y) < level.camera.transform.position.y + level.camera.orthographicSize);
        // The background height scales with the zoom: at size 3.5 it is DEFAULT_BG_SIZE, so a size
        // of 7 would need twice that.
        Assert.Equal(CameraController.DEFAULT_BG_SIZE * level.camera.orthographicSize / 3.5f, level.levelState.background.localScale.y, 3);
    }

    [Fact]
    public void TwoFingersZoomAndPanUntilTheSmartCamTakesOverAgain()
    {
        Level level = Run.Level();
        Transform cam = level.camera.transform;
        Run.Until(level, 9, Run.Plant(1, 0));
        float size = level.camera.orthographicSize;
        // The fingers start 0.6 apart and end 1.2 apart; spreading them must shrink the
        // orthographic size, that is, zoom in.
        Run.Until(level, 9.6f, TwoFingers(9, new Vector2(-0.3f, 2), new Vector2(0.3f, 2), new Vector2(-0.6f, 2), new Vector2(0.6f, 2)));
        Assert.True(level.camera.orthographicSize < size);
        // The reverse pinch, from 1.2 back to 0.6 apart, only has to leave the size above 1.5.
        Run.Until(level, 10.6f, TwoFingers(10, new Vector2(-0.6f, 2), new Vector2(0.6f, 2), new Vector2(-0.3f, 2), new Vector2(0.3f, 2)));
        Assert.True(level.camera.orthographicSize > 1.5f);
        Vector3 before = cam.position;
        // Both fingers move by (+0.2, +0.2) and keep their spacing, a pure pan; the camera must
        // end left of and below where it was, against the fingers' motion.
        Run.Until(level, 11.6f, TwoFingers(11, new Vector2(-0.3f, 2), new Vector2(0.3f, 2), new Vector2(-0.1f, 2.2f), new Vector2(0.5f, 2.2f)));
        Vector3 released = cam.position;
        Assert.True(released.x < before.x && released.y < before.y);
        // The pan ends at 11.4, so the camera must hold still at least until 14 and the smart cam
        // must have moved it again by 18.
        Run.Until(level, 14);
        // Assert.Equal compares Vector3 through Equals, which is exact per component, unlike the
        // tolerant == operator.
        Assert.Equal(released, cam.position);
        Run.Until(level, 18);
        Assert.NotEqual(released, cam.position);
    }

    [Fact]
    public void ADoubleTapRestartsTheSmartCamAtOnce()
    {
        Level level = Run.Level();
        Transform cam = level.camera.transform;
        Run.Until(level, 9.6f, Run.Plant(1, 0).Concat(TwoFingers(9, new Vector2(-0.3f, 2), new Vector2(0.3f, 2), new Vector2(-0.1f, 2.2f), new Vector2(0.5f, 2.2f))).ToArray());
        Vector3 released = cam.position;
        // Two taps at (-1, 5) 0.2 s apart; the camera must move by 10.5, only 1.1 s after the pan
        // ended at 9.4, much sooner than the hold after a pan in the test above.
        Run.Until(level, 10.5f, "10 down 0 -1 5", "10.1 up 0 -1 5", "10.2 down 0 -1 5", "10.3 up 0 -1 5");
        Assert.NotEqual(released, cam.position);
    }

    [Fact]
    public void AfterAWinTouchesWaitForTheOutroThenZoomCutAndDoubleTapAgain()
    {
        Run.FreshPrefs("garden-tests-won.txt");
        Level level = Run.Level();
        Transform cam = level.camera.transform;
        Run.Until(level, 12, Run.Plant(1, 0));
        // Steps 0.1 s at a time until the win registers, so won is the first step time at which
        // HasWonLevel is true, late by at most 0.1 s.
        while (!level.levelState.HasWonLevel())
        {
            Run.Until(level, Time.time + 0.1f);
        }
        float won = Time.time;
        Vector2 left = new Vector2(-0.5f, 3), right = new Vector2(0.5f, 3), farLeft = new Vector2(-2.5f, 3), farRight = new Vector2(2.5f, 3);
        // Within two seconds of the win, a spread at won+0.5 and a swipe at won+1 must neither cut
        // a branch nor count as a manual camera use.
        Run.Until(level, won + 2, TwoFingers(won + 0.5f, left, right, farLeft, farRight).Concat(Run.Swipe(won + 1, -1, 0.5f, 1, 0.5f)).ToArray());
        Assert.Equal(0, level.player.GetNumCuts());
        Assert.Equal(0, Object.FindObjectOfType<CameraController>().timesUsedManualCamThisLevel);
        // By won+15 touches work again: the same spread now zooms in, and the view then holds from
        // release until won+20.
        Run.Until(level, won + 15);
        float size = level.camera.orthographicSize;
        Run.Until(level, won + 16, TwoFingers(won + 15, left, right, farLeft, farRight));
        Assert.True(level.camera.orthographicSize < size);
        Vector3 released = cam.position;
        Run.Until(level, won + 20);
        Assert.Equal(released, cam.position);
        // A double tap at won+20 hands the camera back, and the swipe at won+21.5 must then make
        // exactly one cut.
        Run.Until(level, won + 21, (won + 20) + " down 0 -1 5", (won + 20.1f) + " up 0 -1 5", (won + 20.2f) + " down 0 -1 5", (won + 20.3f) + " up 0 -1 5");
        Assert.NotEqual(released, cam.position);
        Run.Until(level, won + 22, Run.Swipe(won + 21.5f, -3, 1, 3, 1));
        Assert.Equal(1, level.player.GetNumCuts());
        Run.FreshPrefs("garden-tests.txt");
    }

    [Fact]
    public void ManualZoomStaysBetweenTheMinimumAndTheCap()
    {
        Level level = Run.Level();
        Run.Until(level, 6);
        CameraController controller = level.levelState.camController;
        // Negative amounts widen the view and positive ones narrow it: -10 first leaves 3.5, +10
        // drops to MIN_SIZE, and -10 from there stops at 3, so the cap reached after the zoom-in
        // is 3.
        controller.ManualZoomCamera(Vector3.zero, -10);
        Assert.Equal(3.5f, level.camera.orthographicSize, 3);
        controller.ManualZoomCamera(Vector3.zero, 10);
        Assert.Equal(CameraController.MIN_SIZE, level.camera.orthographicSize);
        controller.ManualZoomCamera(Vector3.zero, -10);
        Assert.Equal(3, level.camera.orthographicSize);
    }

    [Fact]
    public void TheSmartCamWaitsLongerTheMoreTheCameraWasUsedAndStopsAfterTwelveUses()
    {
        // Each pass sets the use count before a pan that ends at 5.4: with 0 uses the camera moves
        // again by 10.5, with 8 only by 14, and with 12 not at all by 14.
        int[] uses = { 0, 8, 12 };
        for (int i = 0; i < 3; i++)
        {
            Level level = Run.Level();
            Run.Until(level, 5, Run.Plant(1, 0));
            level.levelState.camController.timesUsedManualCamThisLevel = uses[i];
            Run.Until(level, 5.6f, TwoFingers(5, new Vector2(-0.3f, 2), new Vector2(0.3f, 2), new Vector2(-0.1f, 2.2f), new Vector2(0.5f, 2.2f)));
            Vector3 released = level.camera.transform.position;
            Run.Until(level, 10.5f);
            Assert.Equal(i == 0, released != level.camera.transform.position);
            Run.Until(level, 14);
            Assert.Equal(i < 2, released != level.camera.transform.position);
        }
    }

    [Fact]
    public void TheIntroCannotBePannedAway()
    {
        Level level = Run.Level();
        // This pan at 2 falls inside the intro; the fingers rise by 0.5, but the camera must still
        // be at height 2 at 8 s.
        Run.Until(level, 8, TwoFingers(2, new Vector2(-0.3f, 3), new Vector2(0.3f, 3), new Vector2(0.3f, 3.5f), new Vector2(0.9f, 3.5f)));
        Assert.Equal(2, level.camera.transform.position.y, 2);
    }

    [Fact]
    public void TheCameraStartsFromAnOriginOverride()
    {
        Level level = Run.Level();
        new GameObject("Origin").AddComponent<CameraOriginOverride>().transform.position = new Vector3(1, 3, 0);
        Run.Until(level, 8);
        // The camera's x follows the override's 1 while y ends 0.5 below its 3, and z is
        // DEFAULT_Z.
        Assert.Equal(new Vector3(1, 2.5f, CameraController.DEFAULT_Z), level.camera.transform.position);
    }

    [Fact]
    public void ASignalToTheSwitchMovesItsLeverAndTurnsTheFocusPointOnOnce()
    {
        Level level = Run.Level();
        Run.Until(level, 1);
        // DeltaAngle turns the stored angle into a signed one, so a z of 345 reads as -15; the
        // lever rests at +15 and must flip to -15 within half a second of On.
        Assert.Equal(15, Mathf.DeltaAngle(0, level.leverSwitch.lever.localEulerAngles.z), 1);
        level.leverSwitch.SendMessage("On");
        Run.Until(level, 1.5f);
        Assert.Equal(-15, Mathf.DeltaAngle(0, level.leverSwitch.lever.localEulerAngles.z), 1);
        float ratio = level.focusPoint.focusRatio;
        Run.Until(level, 2);
        Assert.True(ratio > 0 && level.focusPoint.focusRatio > ratio && level.focusPoint.focusRatio < 1);
        // With the focus point switched off by hand, neither On nor Off may switch it back on, so
        // the switch turns it on only once.
        level.focusPoint.isActive = false;
        level.leverSwitch.SendMessage("On");
        Assert.False(level.focusPoint.isActive);
        level.leverSwitch.SendMessage("Off");
        Assert.False(level.focusPoint.isActive);
    }

    [Fact]
    public void TheTrailerClimbsInTwoStagesAndADoubleTapLeavesForTheLevelSelect()
    {
        Level level = Run.Level(true);
        Run.Until(level, 20.1f);
        // At 20.1 the camera sits at height 2.7 with size 5, and by 24.1 it has climbed to 6.17
        // and narrowed to 0.3, the two stages checked here.
        Assert.Equal(2.7f, level.camera.transform.position.y, 2);
        Assert.Equal(5, level.camera.orthographicSize, 2);
        Run.Until(level, 24.1f);
        Assert.Equal(6.17f, level.camera.transform.position.y, 2);
        Assert.Equal(0.3f, level.camera.orthographicSize, 2);
        // A double tap at 24.2 and 24.4 must load the scene named LevelSelect.
        Run.Until(level, 25, "24.2 down 0 0 6", "24.3 up 0 0 6", "24.4 down 0 0 6", "24.5 up 0 0 6");
        Assert.Equal("LevelSelect", Application.loadedLevelName);
    }

    [Fact]
    public void TheLinkUnderlinesUnderTheMouseAndOpensOnAClick()
    {
        Level level = Run.Level();
        // Application.OpenURL is expected to print a line here, so the console writer is swapped
        // for a StringWriter and restored in finally even when an assert fails.
        TextWriter stdout = System.Console.Out;
        var printed = new StringWriter();
        System.Console.SetOut(printed);
        try
        {
            // The mouse over (0, -1.2) underlines the link, moving it to (0, 1) removes the
            // underline, and a click at (0.5, -1.2) opens the link.
            Run.Until(level, 6.5f, "6 mouse 0 -1.2");
            Assert.True(level.link.underline.enabled);
            Run.Until(level, 7.5f, "7 mouse 0 1");
            Assert.False(level.link.underline.enabled);
            Run.Until(level, 8, "7.6 click 0.5 -1.2");
        }
        finally
        {
            System.Console.SetOut(stdout);
        }
        Assert.Contains("Application.OpenURL: https://example.org/credits", printed.ToString());
    }

    [Fact]
    public void PrefsEncodeDecodeAndDefaultWhenMissing()
    {
        var scores = new System.Collections.Generic.List<int> { 3, 1, 4 };
        // A list survives an Encode and Decode round trip, a missing key loads as the default 0,
        // and a saved value loads back.
        Assert.Equal(scores, PlayerPrefsSerializer.Decode<System.Collections.Generic.List<int>>(PlayerPrefsSerializer.Encode(scores)));
        Assert.Equal(0, PlayerPrefsSerializer.Load<int>("no such key"));
        PlayerPrefsSerializer.Save("saved", 7);
        Assert.Equal(7, PlayerPrefsSerializer.Load<int>("saved"));
    }
}
