using System;
using System.IO;

// The start: plays the Unity player's part (boot scene, frames, the player's input lines).
public static class Program
{
    public static int Main(string[] args)
    {
        TextReader oInput = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string sLine;
        while ((sLine = oInput.ReadLine()) != null)
        {
            Console.WriteLine("> " + sLine);
        }
        return 0;
    }
}
