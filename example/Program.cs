// Example host: starts the game with its first scene and runs commands from standard input, one a
// line, until the input ends or the game quits. See README.md for the commands.
using System;

public static class Program
{
    public static void Main()
    {
        Host.Start();
        string line;
        while (!UnityEngine.Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            string output = Host.Execute(line);
            if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
        }
    }
}
