/*
 * Runs the console host on standard input and output.
 */
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            new ConsoleHost(Console.Out).Run(Console.In);
        }
    }
}
