/*
 * Configures log4net once, in a static constructor, from the leap.logging section, and then hands
 * out Log wrappers. The constructor reads the section and builds an appender for each element
 * whose IsValid passes, in the order event log, file, email, debug output. It attaches each one to
 * the root logger, so every logger obtained through GetLogger writes to all of them. Each appender
 * gets the same pattern and a minimum-level rule taken from its element's level. Any exception
 * during setup is written to the Windows Application event log instead of being thrown, and setup
 * stops at that point.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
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
    public static class LogHelper
	{
		private const string LineSeparator = "**************************************************************************";

        /// <summary>
        /// Keys are lower case because configured levels are lowered before lookup; a missing key
        /// falls back to Level.All.
        /// </summary>
        private readonly static IDictionary<string, Level> levels = new Dictionary<string, Level>
        {
            {"error", Level.Error},
            {"warn", Level.Warn},
            {"fatal", Level.Fatal},
            {"info", Level.Info},
            {"debug", Level.Debug},
        };

        static LogHelper()
		{
			try
			{
				// Makes MachineName available to patterns as a global log4net property.
				log4net.GlobalContext.Properties["MachineName"] = Environment.MachineName;
                // GetSection returns null for a missing section; the exception that follows when
                // config is used lands in the catch below.
                LeapLoggingConfiguration config = (LeapLoggingConfiguration)ConfigurationManager.GetSection("leap.logging");
                Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
                var root = hierarchy.Root;

                // Each rendered event is bracketed by the separator line: the layout is the
                // separator, then the configured pattern, then the separator again.
                var pattern = string.Format("{0}{1}{2}", LineSeparator, config.Pattern, LineSeparator);

                // Holds whichever appender was created last, and that is the one
                // BasicConfigurator.Configure receives below.
                AppenderSkeleton appender = null;

                if (config.EventLogger.IsValid())
                {
                    appender = CreateEventLogAppender(config.EventLogger, pattern);
                    root.AddAppender(appender);
                }

                if (config.FileLogger.IsValid())
                {
                    appender = CreateFileAppender(config.FileLogger, pattern);
                    root.AddAppender(appender);
                }

                if (config.EmailLogger.IsValid())
                {
                    appender = CreateSmtpAddpender(config.EmailLogger, pattern);
                    root.AddAppender(appender);
                }

                if (config.DebugOutputLogger.IsValid())
                {
                    appender = CreateOutputDebugStringAppender(config.DebugOutputLogger, pattern);
                    root.AddAppender(appender);
                }

                BasicConfigurator.Configure(appender);
            }
			catch(Exception ex)
			{
                // Uses Application as the event source, so setup failures are recorded without
                // relying on any appender.
                EventLog.WriteEntry("Application", ex.ToString());
			}
		}

		private static FileAppender CreateFileAppender(FileLoggerElement config, string pattern)
		{
		    // Chooses between two differently filtered appenders. Both overwrite rather than
		    // append to the file when they start.
		    if (config.EnableRolloing)
            {
                // Rolls by size. Because AppendToFile is false, each start begins a fresh file,
                // and maxBackups backups are kept.
                var appender = new RollingFileAppender()
                {
                    File = config.File,
                    Layout = new PatternLayout(pattern),
                    AppendToFile = false,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    MaxFileSize = config.MaxSize,
                    MaxSizeRollBackups = config.MaxBackups,
                    StaticLogFileName = false
                };

                appender.ClearFilters();

                // Example: level Warn is lowered to warn, so Warn, Error and Fatal events are
                // written and Info and Debug are dropped.
                var filter = new LevelRangeFilter
                {
                    LevelMin = levels.ContainsKey(config.Level.ToLower()) ? levels[config.Level.ToLower()] : Level.All
                };

                appender.AddFilter(filter);

                // Must run after every property and filter is set, since it opens the file using
                // them.
                appender.ActivateOptions();

                return appender;
            }

            var fileAppender = new FileAppender
            {
			    Layout = new PatternLayout(pattern),
                AppendToFile = false,
			    File = config.File
			};

            var levelMatchFilter = new LevelMatchFilter
            {
                LevelToMatch = levels.ContainsKey(config.Level.ToLower()) ? levels[config.Level.ToLower()] : Level.All
            };

            fileAppender.ClearFilters();
            fileAppender.AddFilter(levelMatchFilter);
            // Threshold drops events below the configured level before filters run. With an
            // unknown level it is Level.All, and nothing is dropped.
            fileAppender.Threshold = levelMatchFilter.LevelToMatch;
			
			levelMatchFilter.ActivateOptions();
            fileAppender.ActivateOptions();

            return fileAppender;
		}

		private static SmtpAppender CreateSmtpAddpender(EmailLoggerElement config, string pattern)
		{
			var appender = new SmtpAppender();

			appender.Layout = new PatternLayout(pattern);

			// Same minimum-level rule as the rolling file appender; an unrecognized level lets
			// every event through to email.
			var filter = new LevelRangeFilter
			{
			    LevelMin = levels.ContainsKey(config.Level.ToLower()) ? levels[config.Level.ToLower()] : Level.All
			};

			appender.ClearFilters();
			appender.AddFilter(filter);

			appender.SmtpHost = config.SmtpServer;
			appender.From = config.Sender;
			appender.Port = config.Port;
			appender.Subject = config.Subject;
			appender.To = config.Receiver;

			return appender;
		}

        /// <summary>
        /// 输出到VS的Debug窗口
        /// </summary>
		[RegistryPermission(System.Security.Permissions.SecurityAction.Demand, Unrestricted=false)]
		private static OutputDebugStringAppender CreateOutputDebugStringAppender(DebugOutputLoggerElement config, string pattern)
		{
            var appender = new OutputDebugStringAppender() { Layout = new PatternLayout(pattern) };
            var filter = new LevelRangeFilter
            {
                LevelMin = levels.ContainsKey(config.Level.ToLower()) ? levels[config.Level.ToLower()] : Level.All
            };

            appender.ClearFilters();
            appender.AddFilter(filter);

            return appender;
		}

        private static EventLogAppender CreateEventLogAppender(EventLogElement config, string pattern)
        {
            var appender = new EventLogAppender() { Layout = new PatternLayout(pattern) };

            appender.ClearFilters();

            var filter = new LevelRangeFilter
            {
                LevelMin = levels.ContainsKey(config.Level.ToLower()) ? levels[config.Level.ToLower()] : Level.All
            };

            appender.AddFilter(filter);

            appender.LogName = config.LogName;
            appender.ApplicationName = config.ApplicationName;

            // Called after LogName and ApplicationName are set so that activation uses them.
            appender.ActivateOptions();

            return appender;
        }

        /// <summary>
        /// Calling either overload triggers the static constructor first, so appenders are attached
        /// before the first logger is returned. Each call wraps log4net's logger for that type or
        /// name in a new Log.
        /// </summary>
        public static Log GetLogger(Type type)
        {
            return new Log(LogManager.GetLogger(type));
        }
        public static Log GetLogger(string name)
        {
            return new Log(LogManager.GetLogger(name));
        }
	}
		
}
