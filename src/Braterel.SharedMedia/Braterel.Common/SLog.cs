/*
 * Writes log messages to standard output, one per line.
 */
using System;

namespace Braterel.Common
{
    public static class SLog
    {
        public static void L(string msg)
        {
            Console.WriteLine(msg);
        }
    }
}
