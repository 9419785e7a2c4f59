// The host: plays Unity's part. It registers the scenes and assets, starts the boot scene, runs frames
// at a fixed 1/60 s and reads typed commands from standard input, one a line.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data") Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.GetFullPath(args[i + 1]));
            }
            Debug.isDebugBuild = Array.IndexOf(args, "--debug") >= 0;
            Session session = Session.Start();
            session.Frames(1);
            Console.WriteLine("Commands: show, click NAME, key KEY, action NAME [VALUE], aim X Y, hit NAME, drag NAME VALUE, focus on|off, wait SECONDS, quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                if (!session.Run(line) || Application.QuitRequested) break;
            }
            if (!Application.QuitRequested) Application.Quit();
            return 0;
        }
    }
}
