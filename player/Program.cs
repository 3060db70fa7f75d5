// The start: `dotnet run --project player -- [SCENE]` opens SCENE (default: the first scene) and reads the
// typed commands of DESIGN.md from standard input, one a line.
using System;

namespace GamePlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var player = new GameSession();
            player.Start(args.Length > 0 ? args[0] : GameSession.FirstScene);
            string line;
            while (!UnityEngine.Application.isQuitting && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                player.Run(line);
            }
            player.Stop();
            return 0;
        }
    }
}
