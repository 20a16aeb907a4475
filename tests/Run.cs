using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's level and plays script lines on it through the example's own loop; fails
/// on any error the engine logged.
/// </summary>
public static class Run
{
    static Run()
    {
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "garden-tests-" + System.Guid.NewGuid() + ".txt");
    }

    public static Level Level(bool trailer = false)
    {
        return global::Level.Build(trailer);
    }

    public static string Script(Level level, params string[] lines)
    {
        var output = new StringWriter();
        var errors = new StringWriter();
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
        Assert.Equal("", errors.ToString());
        return output.ToString();
    }
}
