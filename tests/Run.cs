/*
 * Shares one prefs file, one level builder and one script runner among all tests, and writes the
 * touch lines they feed to Program.Run. Every run captures the console error stream and fails the
 * test if anything was written to it. Because the tests share GameState.Instance, the prefs path
 * and the redirected Console.Error, the assembly attribute below runs the tests one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's level and plays script lines on it through the example's own loop; fails
/// on any error the engine logged.
/// </summary>
public static class Run
{
    /// <summary>
    /// The static constructor runs before any member of Run is used, so every test starts with the
    /// default prefs path set and its file removed.
    /// </summary>
    static Run()
    {
        FreshPrefs("garden-tests.txt");
    }

    public static void FreshPrefs(string name)
    {
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), name);
        // File.Delete does not throw when the file is missing, so a first run with no file works.
        File.Delete(PlayerPrefs.path);
    }

    public static Level Level(bool trailer = false)
    {
        return global::Level.Build(trailer);
    }

    public static string Script(Level level, params string[] lines)
    {
        var output = new StringWriter();
        var errors = new StringWriter();
        // The real stream is kept so that the finally block can restore it even when Program.Run
        // throws.
        TextWriter stderr = System.Console.Error;
        System.Console.SetError(errors);
        try
        {
            Program.Run(level, lines, output);
        }
        finally
        {
            System.Console.SetError(stderr);
        }
        // Any text the engine logged as an error during the run fails the test here, after stderr
        // has been restored.
        Assert.Equal("", errors.ToString());
        return output.ToString();
    }

    public static string Until(Level level, float time, params string[] lines)
    {
        // Appends a final end line, so Until(level, 14) runs the given lines and then stops the
        // clock at time 14.
        return Script(level, lines.Append(time + " end").ToArray());
    }

    /// <summary>
    /// A touch at (x, y) dragged straight out through the surface and let go at (releaseX, y + 1.2).
    /// </summary>
    public static string[] Plant(float time, float x, float y = -0.2f, float releaseX = float.NaN)
    {
        // NaN marks a release straight above the touch; the moves then go from y to y + 0.6 to y +
        // 1.2, 0.2 s apart.
        releaseX = float.IsNaN(releaseX) ? x : releaseX;
        return new[]
        {
            time + " down 0 " + x + " " + y,
            (time + 0.2f) + " move 0 " + x + " " + (y + 0.6f),
            (time + 0.4f) + " move 0 " + releaseX + " " + (y + 1.2f),
            (time + 0.6f) + " up 0 " + releaseX + " " + (y + 1.2f),
        };
    }

    public static string[] Swipe(float time, float x1, float y1, float x2, float y2)
    {
        // Swipes use touch id 1, so they never mix with the plant drag on id 0.
        return new[] { time + " down 1 " + x1 + " " + y1, (time + 0.1f) + " move 1 " + x2 + " " + y2, (time + 0.2f) + " up 1 " + x2 + " " + y2 };
    }

    public static IEnumerable<TreeBranch> Branches(Tree tree)
    {
        // Dead branches are left out, so a fully cut tree yields an empty sequence.
        return tree.branches.Values.Where(b => !b.IsDead());
    }

    public static IEnumerable<TreeBranch> AllBranches()
    {
        return GameState.Instance.trees.SelectMany(Branches);
    }
}
