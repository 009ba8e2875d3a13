// The start: builds the scene, runs frames until start-up settles, prints the start-up log, then reads commands
// (one a line) from the SCRIPT file or standard input, runs them and prints what they report.
// dotnet run --project player -- [SCRIPT | FILE.drainage]
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string script = null;
        foreach (var a in args)
            if (!a.EndsWith(".drainage", StringComparison.OrdinalIgnoreCase) && !a.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                && !a.StartsWith("--") && File.Exists(a))
                script = a;

        EngineLoop.LogWriter = Console.Out;
        Console.WriteLine("[player] building the scene");
        var scene = Scene.Build();
        if (Scene.Unresolved != null)
            foreach (var u in Scene.Unresolved) Console.WriteLine("[wiring] left empty: " + u);
        // Start-up: Start messages, the blank drawing, the licence check and the delayed steps (0.5 s, the web checks).
        EngineLoop.RunFrames(60);
        Console.WriteLine("[player] started; exceptions so far: " + EngineLoop.ExceptionCount);

        var commands = new Commands(scene);
        TextReader reader = script != null ? File.OpenText(script) : Console.In;
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            if (script != null && line.Trim().Length > 0) Console.WriteLine("> " + line);
            string output = commands.Run(line);
            if (output.Length > 0) Console.Write(output);
            Console.Out.Flush();
            if (commands.Quit) break;
        }
        return 0;
    }
}
