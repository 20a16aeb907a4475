// The start: builds the level, reads timed input lines, drives the frame loop at 30 frames a
// second and prints a status line each simulated second and at each input line.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
    public const int FRAMES_PER_SECOND = 30;
    const float RUN_AFTER_LAST_LINE = 10;

    /// <summary>
    /// Used when no script path is given. Each line is a time in seconds and a verb. Touch verbs
    /// then take a finger and world x, y, and mouse and click take world x, y.
    /// </summary>
    static readonly string[] builtInScript =
    {
        "1.0 down 0 0 -0.2",
        "1.2 move 0 0.1 0.5",
        "1.4 move 0 0.3 1",
        "1.6 up 0 0.3 1",
        "7.0 down 1 -1 1.6",
        "7.1 move 1 0.1 1.6",
        "7.2 up 1 0.1 1.6",
        "28 end",
    };

    struct Step
    {
        public float time;
        public string verb, text;
        public int finger;
        public Vector2 pos;
    }

    public static void Main(string[] args)
    {
        bool trailer = args.Contains("--trailer");
        // The first argument other than --trailer is taken as the script path.
        string path = args.FirstOrDefault(a => a != "--trailer");
        string[] lines = path == null ? builtInScript : File.ReadAllLines(path);
        Level level = Level.Build(trailer);
        System.Console.WriteLine("level " + Application.loadedLevelName + (GameState.Instance.HasFinishedGame() ? ", game finished" : ""));
        Run(level, lines, System.Console.Out);
    }

    /// <summary>
    /// Plays the lines, whose times count from the level's start, until the end line, or until 10 s
    /// after the last line.
    /// </summary>
    public static void Run(Level level, string[] lines, TextWriter output)
    {
        List<Step> steps = Parse(lines, output);
        int endIndex = steps.FindIndex(s => s.verb == "end");
        // Without an end line, the run goes 10 s past the last line, or past the current time if
        // no line was read. A script ending at 7.2 runs to 17.2 s, frame 516.
        float end = endIndex >= 0 ? steps[endIndex].time : (steps.Count > 0 ? steps[steps.Count - 1].time : Time.time) + RUN_AFTER_LAST_LINE;
        int next = 0;
        // Frame n falls at n/30 s, so an end at 28 s stops after frame 840.
        for (int frame = Time.frameCount + 1; frame <= Mathf.RoundToInt(end * FRAMES_PER_SECOND); frame++)
        {
            float now = frame / (float)FRAMES_PER_SECOND;
            var applied = new List<string>();
            bool clicked = false;
            // The 0.001 s slack lets a line at 1.2 s fire on frame 36 despite float rounding.
            while (next < steps.Count && steps[next].time <= now + 0.001f)
            {
                clicked |= Apply(steps[next]);
                applied.Add(steps[next++].text);
            }
            // The button is let go after the step, so a click holds it for exactly one frame.
            Engine.Step(1f / FRAMES_PER_SECOND);
            if (clicked)
            {
                Input.SetMouse(Input.mousePosition, false);
            }
            foreach (string text in applied)
            {
                output.WriteLine(Status(level, now) + "   <- " + text);
            }
            // A plain status prints once per simulated second, only on frames that printed no
            // line.
            if (applied.Count == 0 && frame % FRAMES_PER_SECOND == 0)
            {
                output.WriteLine(Status(level, now));
            }
        }
    }

    static List<Step> Parse(string[] lines, TextWriter output)
    {
        var steps = new List<Step>();
        for (int i = 0; i < lines.Length; i++)
        {
            // Split on any whitespace. Blank lines are skipped without a message.
            string[] words = lines[i].Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            var step = new Step { text = lines[i].Trim(), verb = words.Length > 1 ? words[1] : "" };
            // Times must not go back, so a line earlier than the last kept one is skipped. Numbers
            // use '.' for decimals whatever the culture.
            bool ok = Number(words[0], out step.time) && (steps.Count == 0 || step.time >= steps[steps.Count - 1].time);
            float x = 0, y = 0;
            switch (step.verb)
            {
                case "down":
                case "move":
                case "up":
                    ok &= words.Length == 5 && int.TryParse(words[2], out step.finger) && Number(words[3], out x) && Number(words[4], out y);
                    break;
                case "mouse":
                case "click":
                    ok &= words.Length == 4 && Number(words[2], out x) && Number(words[3], out y);
                    break;
                case "end":
                    ok &= words.Length == 2;
                    break;
                default:
                    ok = false;
                    break;
            }
            step.pos = new Vector2(x, y);
            if (ok)
            {
                steps.Add(step);
            }
            else
            {
                output.WriteLine("line " + (i + 1) + ": cannot read \"" + lines[i] + "\", skipped");
            }
        }
        return steps;
    }

    static bool Number(string word, out float value)
    {
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Sets the input the line asks for; true for a click, whose button is let go after the frame.
    /// </summary>
    static bool Apply(Step step)
    {
        // Script positions are world points, turned into screen points through the main camera as
        // it stands on that frame.
        Vector3 screen = Camera.main.WorldToScreenPoint(step.pos);
        switch (step.verb)
        {
            case "down":
                Input.SetTouch(step.finger, screen, TouchPhase.Began);
                break;
            case "move":
                Input.SetTouch(step.finger, screen, TouchPhase.Moved);
                break;
            case "up":
                Input.SetTouch(step.finger, screen, TouchPhase.Ended);
                break;
            case "mouse":
            case "click":
                Input.SetMouse(screen, step.verb == "click");
                return step.verb == "click";
        }
        return false;
    }

    /// <summary>
    /// A decaying tree clears its flower count, then loses its flowers one by one; only trees that
    /// stand are counted.
    /// </summary>
    static bool Standing(Tree tree)
    {
        return !tree.isDecaying && !(tree.trunkBranch != null && tree.trunkBranch.recycled);
    }

    public static string Status(Level level, float now)
    {
        List<Tree> trees = GameState.Instance.trees;
        // Only live branches count. With none, depth and mean tip x show 0, since Max and Average
        // throw on an empty sequence.
        List<TreeBranch> branches = trees.SelectMany(t => t.branches.Values).Where(b => !b.IsDead()).ToList();
        // A won level shows won even if lostLevel is set.
        string state = level.levelState.HasWonLevel() ? "won" : level.levelState.lostLevel ? "lost" : "playing";
        Transform cam = level.camera.transform;
        return string.Format(CultureInfo.InvariantCulture,
            "{0,6:0.00}s trees {1} branches {2} depth {3} flowers {4} score {5} cuts {6} {7} | camera {8:0.00} {9:0.00} size {10:0.00}"
            + " | seeds {11} {12} | tips x {13:0.00} | reserve {14} | petals {15} | rock {16:0.00} {17:0.00} | lever {18:0} focus {19:0.00} | underline {20}",
            now, trees.Count, branches.Count, branches.Count == 0 ? 0 : branches.Max(b => b.depth), trees.Where(Standing).Sum(t => t.currentFruitTotal),
            level.player.fruitScore, level.player.GetNumCuts(), state, cam.position.x, cam.position.y, level.camera.orthographicSize,
            level.zone.seeds, level.treeNode.seeds, branches.Count == 0 ? 0 : branches.Average(b => b.GetEndPos().x),
            branches.SelectMany(b => b.myFruit).Count(f => f.IsReserve()), level.starsScore.stars.Sum(s => s.petals),
            level.rock.transform.position.x, level.rock.transform.position.y, Mathf.DeltaAngle(0, level.leverSwitch.lever.localEulerAngles.z),
            level.focusPoint.focusRatio, level.link.underline.enabled ? "on" : "off");
    }
}
