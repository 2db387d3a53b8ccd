/*
 * Filters console messages against one static level shared by all callers, and ConsoleCommand
 * changes that level for everyone at once.
 */
using System;
using Crestron.SimplSharp;

namespace Janus.Debug
{
    /// <summary>
    /// Console logging by level: verbose, debug, info and error, info by default.
    /// </summary>
    public class Debug
    {
        /// <summary>
        /// The index is the level number, and "off" at 4 is above every level that Print is called
        /// with, so nothing prints.
        /// </summary>
        private static readonly string[] Levels = { "v", "d", "i", "e", "off" };
        /// <summary>
        /// 2 is "i", so verbose and debug messages are dropped.
        /// </summary>
        private static int _level = 2;

        public static readonly Debug DBG = new Debug();

        #region Logging
        public void v(string message)
        {
            Print(0, message);
        }

        public void d(string message)
        {
            Print(1, message);
        }

        public void i(string message)
        {
            Print(2, message);
        }

        public void e(string message)
        {
            Print(3, message);
        }

        private static void Print(int level, string message)
        {
            if (level >= _level)
            {
                CrestronConsole.PrintLine(message);
            }
        }
        #endregion

        #region Console
        /// <summary>
        /// "debug v|d|i|e|off" sets the level; the level now in force is printed.
        /// </summary>
        public static void ConsoleCommand(string[] args)
        {
            if (args.Length > 1)
            {
                // An unknown word gives -1 and keeps the level, so "debug x" leaves it unchanged.
                int level = Array.IndexOf(Levels, args[1].ToLower());
                if (level >= 0)
                {
                    _level = level;
                }
            }
            // This line bypasses Print, so the level shows even at "off".
            CrestronConsole.PrintLine(string.Format("Debug level : {0}", Levels[_level]));
        }
        #endregion
    }
}
