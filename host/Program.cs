using System;

namespace Host
{
    /// <summary>
    /// Starts the game and runs one command a line from standard input, printing the screen after each.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            // The statistics go to the server stand-in on this machine unless the setting names another address.
            if (Environment.GetEnvironmentVariable("STATISTICS_URL") == null)
            {
                Environment.SetEnvironmentVariable("STATISTICS_URL", "http://127.0.0.1:8765/");
            }
            using var host = GameHost.Start();
            Console.WriteLine(host.Screen());
            string line;
            while (!host.HasQuit && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine();
                Console.WriteLine("> " + line.Trim());
                Console.WriteLine(host.Send(line));
            }
            return 0;
        }
    }
}
