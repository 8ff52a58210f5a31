using UnityEngine;

// dotnet run --project example < lines: one command a line (see README.md).
public static class Program
{
    public static void Main()
    {
        var game = new Game();
        string line;
        while (!Engine.QuitRequested && (line = System.Console.ReadLine()) != null)
            game.Run(line);
    }
}
