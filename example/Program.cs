/*
 * Logs one message at each level, the error with an attached exception, through a logger obtained
 * for the Program type, then logs once more through a logger obtained by a string name.
 */
using System;

namespace Leap.Logging.Example
{
    public static class Program
    {
        public static void Main()
        {
            var log = LogHelper.GetLogger(typeof(Program));
            log.Debug("Starting the example.");
            log.Info("Reading the orders.");
            log.Warn("The orders file is empty.");
            log.Error("Could not reach the orders service.", new InvalidOperationException("Connection refused"));
            log.Fatal("Giving up.");
            LogHelper.GetLogger("Example.Orders").Info("Logged through a logger named by a string.");
        }
    }
}
