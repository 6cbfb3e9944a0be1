using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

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

    // One component standing on the floor 30 degrees left (first), one held (second).
    protected Item[] FloorAndHeld(string floor, string held)
    {
        Forge.Start();
        ItemGeneration generation = Player.GetComponent<ItemGeneration>();
        generation.SpawnItemComponent(floor, Forge.Slot(330, 1.9f) + Vector3.up);
        generation.SpawnItemComponent(held, Vector3.up);
        Run("wait 1");
        Item[] items = Object.FindObjectsOfType<Item>().OrderBy(i => i.transform.position.y).ToArray();
        Player.GetComponent<PlayerControl>().HoldGameObject(items[1].gameObject);
        return items;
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
