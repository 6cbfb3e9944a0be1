/*
 * Feeds typed command lines to Program.Main through a swapped Console.In, then checks that the
 * Forge level ran them and the player holds the ore.
 */
using System;
using System.IO;
using Xunit;

public class StartTests : LevelTest
{
    [Fact]
    public void StartCommandRunsTheLevelOnTypedLines()
    {
        TextReader input = Console.In;
        Console.SetIn(new StringReader("wait 1\nlook 3500 0\npress Interact\nwait 0.2\n"));
        try
        {
            Program.Main(new string[0]);
        }
        finally
        {
            // Restoring the reader in finally keeps later tests off the string input even if Main
            // throws.
            Console.SetIn(input);
        }
        Assert.Equal("Forge", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(GameManager.instance.GameStarted);
        Assert.Equal("IronOre(Clone)", Player.GetComponent<PlayerControl>().HoldObject.name);
    }
}
