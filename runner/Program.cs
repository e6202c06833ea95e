// Starts the editor on the stand-in engine and feeds it the commands read from standard input.
using System;
using UnityEngine;

static class Program
{
    [STAThread]
    static int Main()
    {
        var host = new Host(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!host.Run(line)) Console.WriteLine("? " + line);
        }
        PlayerPrefs.Save();
        return 0;
    }
}
