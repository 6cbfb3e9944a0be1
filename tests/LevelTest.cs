using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test of the example's level: saves go to a fresh folder, the output is captured, and the
/// engine is reset afterwards.
/// </summary>
public abstract class LevelTest : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected LevelTest()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "forge-test-" + Guid.NewGuid().ToString("N"));
        Console.SetOut(output);
    }

    protected string Output => output.ToString();

    protected GameObject Player => Forge.Player;

    protected static void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Forge.Run(line);
        }
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Engine.Reset();
        if (Directory.Exists(Application.persistentDataPath))
        {
            Directory.Delete(Application.persistentDataPath, true);
        }
    }
}
