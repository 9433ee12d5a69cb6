using System;
using CyroRix.Logging;

namespace Examples.Logging
{
    /// <summary>
    /// Logs each command-line argument as one line and prints where the log file is.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Log.Init("example.log");
            foreach (string message in args)
            {
                Log.LogMessage(message);
            }
            Console.WriteLine(Log.LogPath);
        }
    }
}
