using System;

namespace Shell
{
    /// <summary>
    /// Messages of the command-line program.
    /// </summary>
    internal static class ConsoleOutput
    {
        public static void Show(string message, bool isError)
        {
            (isError ? Console.Error : Console.Out).WriteLine(message);
        }
    }
}
