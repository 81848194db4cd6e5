// The host's part of the player: starts one of the game's starts, then reads commands from standard input and prints the screen after each.
using System;

namespace Play
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string start = args.Length > 0 ? args[0] : "game";
            if (!Starts.Begin(start))
            {
                Console.Error.WriteLine($"unknown start '{start}': use one of {string.Join(", ", Starts.Names)}");
                return 2;
            }
            Console.WriteLine(Driver.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
                if (line.Trim().Length > 0) Console.WriteLine(Driver.Run(line));
            return 0;
        }
    }
}
