using System;
using System.IO;

namespace Example
{
    /// <summary>
    /// Starts the game (or, with --scene test, the board alone) and reads the device's input as
    /// commands from standard input, one a line, until the game quits or the input ends.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string folder = Path.Combine(Path.GetTempPath(), "tankbreaker");
            int scene = SceneBuilder.GameScene;
            string device = Path.Combine(folder, "device"), cloud = Path.Combine(folder, "cloud"), account = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--scene": scene = args[i + 1] == "test" ? SceneBuilder.TestScene : SceneBuilder.GameScene; break;
                    case "--device": device = args[i + 1]; break;
                    case "--cloud": cloud = args[i + 1]; break;
                    case "--account": account = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("options: --scene game|test, --device FOLDER, --cloud FOLDER, --account NAME");
                        return 2;
                }
            }

            var host = new Host(scene, device, cloud, account, Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                if (!host.Run(line)) break;
            }
            Console.WriteLine(UnityEngine.Engine.QuitRequested ? "the game has quit" : "end of input");
            return 0;
        }
    }
}
