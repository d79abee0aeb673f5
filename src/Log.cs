/*
 * Wraps a log4net logger so that each level method forwards to it and discards any exception it
 * raises, so a failing appender never reaches the caller. Instances come from LogHelper.GetLogger,
 * whose static constructor configures log4net before the first one is made.
 */
using System;
using System.Diagnostics;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Config;
using log4net.Filter;
using log4net.Core;
using Leap.Logging.Configuration;

namespace Leap.Logging
{
	public class Log
	{
		private readonly ILog innerLog;

		/// <summary>
		/// Internal, so code outside the assembly gets instances only from LogHelper.GetLogger.
		/// </summary>
		internal Log(ILog innerLog)
		{
			this.innerLog = innerLog;
		}

		/// <summary>
		/// The empty catch swallows every exception, so a logging call returns normally even when
		/// writing fails; every other method here follows the same pattern.
		/// </summary>
		public void Error(object message)
		{
		    try
		    {
		        innerLog.Error(message);
		    }
		    catch
		    {
		    }
		}

		/// <summary>
		/// The exception is passed along to log4net with the message, so layouts that render
		/// exceptions can include its details.
		/// </summary>
		public void Error(object message, Exception ex)
		{
            try
            {
                innerLog.Error(message, ex);
            }
            catch
		    {
		    }
		}

        public void Warn(object message)
        {
            try
            {
                innerLog.Warn(message);
            }
            catch
            {
            }
        }

        public void Warn(object message, Exception ex)
        {
            try
            {
                innerLog.Warn(message, ex);
            }
            catch
            {
            }
        }

        public void Fatal(object message)
        {
            try
            {
                innerLog.Fatal(message);
            }
            catch
            {
            }
        }

        public void Fatal(object message, Exception ex)
        {
            try
            {
                innerLog.Fatal(message, ex);
            }
            catch
            {
            }
        }

        public void Info(object message)
        {
            try
            {
                innerLog.Info(message);
            }
            catch
            {
            }
        }

        public void Info(object message, Exception ex)
        {
            try
            {
                innerLog.Info(message, ex);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Debug events still go through log4net, where the level filters set up by LogHelper
        /// decide whether any appender writes them.
        /// </summary>
        public void Debug(object message)
        {
            try
            {
                innerLog.Debug(message);
            }
            catch
            {
            }
        }

        public void Debug(object message, Exception ex)
        {
            try
            {
                innerLog.Debug(message, ex);
            }
            catch
            {
            }
        }
    }
}
