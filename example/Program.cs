// The start: builds the scene, then takes the user's commands from standard input, one a line,
// until the input ends. The scripts' log goes to the console as well.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        var output = Console.Out;
        SceneBuilder.Build();
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            string command = line.Trim();
            if (command.Length == 0 || command.StartsWith("#")) continue;
            output.WriteLine("> " + command);
            Host.Execute(line, output);
            output.Flush();
        }
        return 0;
    }
}
