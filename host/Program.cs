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
