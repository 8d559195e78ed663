using System;

/// <summary>Starts the client: the engine's part, done by the host (see README).</summary>
public static class HostProgram
{
    public static void Main(string[] _args)
    {
        Console.WriteLine("Host: the scene comes with the app issue.");
    }
}
