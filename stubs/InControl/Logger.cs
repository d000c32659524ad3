// Stand-in for InControl's Logger (library not available here): errors go to the console.
using System;

namespace InControl
{
    public static class Logger
    {
        public static void LogError(string text)
        {
            Console.Error.WriteLine("InControl error: " + text);
        }
    }
}
