using System;

/// <summary>
/// The start: builds the level, starts the host (with as many players as the first argument
/// says, one by default) and runs the typed input lines.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Forge.Start(args.Length > 0 ? int.Parse(args[0]) : 1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Forge.Run(line);
        }
    }
}
