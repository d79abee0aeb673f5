/*
 * Declares the leap.logging configuration section that LogHelper reads once, in its static
 * constructor, to decide which log4net appenders to build. The section holds a required layout
 * pattern and four optional child elements, one for each destination: file, email, debug output
 * and Windows event log. Each element exposes its attributes as read-only typed properties and has
 * an IsValid check. LogHelper builds and attaches an appender only for an element whose IsValid
 * returns true, so an element with empty key fields switches that destination off.
 */
using System.Configuration;

namespace Leap.Logging.Configuration
{
	/// <summary>
	/// Properties are read through the base indexer by attribute name, so each name string must
	/// match the one in its ConfigurationProperty attribute.
	/// </summary>
	public class LeapLoggingConfiguration : ConfigurationSection
	{
        /// <summary>
        /// LogHelper places this pattern between two separator lines and gives the result to every
        /// appender as its PatternLayout.
        /// </summary>
        [ConfigurationProperty("pattern", IsRequired = true)]
        public string Pattern
        {
            get
            {
                return (string)this["pattern"];
            }
        }


        [ConfigurationProperty("fileLogger", IsRequired=false)]
        public FileLoggerElement FileLogger
        {
            get
            {
                return (FileLoggerElement)this["fileLogger"];
            }
        }

        [ConfigurationProperty("emailLogger", IsRequired = false)]
        public EmailLoggerElement EmailLogger
        {
            get
            {
                return (EmailLoggerElement)this["emailLogger"];
            }
        }

        [ConfigurationProperty("debugOutputLogger", IsRequired=false)]
        public DebugOutputLoggerElement DebugOutputLogger
        {
            get
            {
                return (DebugOutputLoggerElement)this["debugOutputLogger"];
            }
        }

        [ConfigurationProperty("eventLogger", IsRequired = false)]
        public EventLogElement EventLogger
        {
            get
            {
                return (EventLogElement)this["eventLogger"];
            }
        }
	}

    public class FileLoggerElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get
            {
                return (string)this["name"];
            }
        }

        [ConfigurationProperty("file", IsRequired = true)]
        public string File
        {
            get
            {
                return (string)this["file"];
            }
        }

        /// <summary>
        /// Passed to RollingFileAppender.MaxFileSize as a byte count, and read only when
        /// enableRolling is true.
        /// </summary>
        [ConfigurationProperty("maxSize", IsRequired = true)]
        public int MaxSize
        {
            get
            {
                return (int)this["maxSize"];
            }
        }

        /// <summary>
        /// True selects a size-rolling file appender. False selects a plain FileAppender that
        /// ignores maxSize and maxBackups.
        /// </summary>
        [ConfigurationProperty("enableRolling", IsRequired = true)]
        public bool EnableRolloing
        {
            get
            {
                return (bool)this["enableRolling"];
            }
        }

        /// <summary>
        /// Number of rolled files kept; it is 2 when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("maxBackups", IsRequired = false, DefaultValue = 2)]
        public int MaxBackups
        {
            get
            {
                return (int)this["maxBackups"];
            }
        }

        /// <summary>
        /// Lowered and matched against error, warn, fatal, info and debug; any other value makes
        /// the appender accept every level. The same rule applies to the level of every element.
        /// </summary>
        [ConfigurationProperty("level", IsRequired = true)]
        public string Level
        {
            get
            {
                return (string)this["level"];
            }
        }

        /// <summary>
        /// Checks only name and file; maxSize, enableRolling and level are not examined here.
        /// </summary>
        public bool IsValid()
        {
            if(string.IsNullOrEmpty(Name))
            {
                return false;
            }
            if(string.IsNullOrEmpty(File))
            {
                return false;
            }
            return true;
        }
    }

    public class EmailLoggerElement : ConfigurationElement
	{
		[ConfigurationProperty("name", IsRequired = true)]
		public string Name
		{
			get
			{
				return (string)this["name"];
			}
		}

		[ConfigurationProperty("sender", IsRequired = true)]
		public string Sender
		{
			get
			{
				return (string)this["sender"];
			}
		}

		[ConfigurationProperty("receiver", IsRequired = true)]
		public string Receiver
		{
			get
			{
				return (string)this["receiver"];
			}
		}

		[ConfigurationProperty("smtpServer", IsRequired = true)]
		public string SmtpServer
		{
			get
			{
				return (string)this["smtpServer"];
			}
		}

		/// <summary>
		/// The validator is given no bounds, so zero and negative values pass it; IsValid then
		/// rejects them, e.g. port 0 disables email logging.
		/// </summary>
		[ConfigurationProperty("port", IsRequired = true)]
		[IntegerValidator]
		public int Port
		{
			get
			{
				return (int)this["port"];
			}
		}

		[ConfigurationProperty("subject", IsRequired = true)]
		public string Subject
		{
			get
			{
				return (string)this["subject"];
			}
		}

		[ConfigurationProperty("level", IsRequired = true)]
		public string Level
		{
			get
			{
				return (string)this["level"];
			}
		}

		/// <summary>
		/// Requires name, sender, receiver, a positive port and a level; subject and smtpServer do
		/// not affect the result.
		/// </summary>
		public bool IsValid()
		{
			if (string.IsNullOrEmpty(Name))
			{
				return false;
			}

			if (string.IsNullOrEmpty(Sender))
			{
				return false;
			}

			if (string.IsNullOrEmpty(Receiver))
			{
				return false;
			}

			if (Port <= 0)
			{
				return false;
			}

			if (string.IsNullOrEmpty(Level))
			{
				return false;
			}

			return true;
		}
	}

	public class DebugOutputLoggerElement : ConfigurationElement
	{
		[ConfigurationProperty("name", IsRequired = true)]
		public string Name
		{
			get
			{
				return (string)this["name"];
			}
		}

		[ConfigurationProperty("level", IsRequired = true)]
		public string Level
		{
			get
			{
				return (string)this["level"];
			}
		}

		/// <summary>
		/// Both name and level must be non-empty for LogHelper to attach a debug-output appender.
		/// </summary>
		public bool IsValid()
		{
			if (string.IsNullOrEmpty(Name))
			{
				return false;
			}

			if (string.IsNullOrEmpty(Level))
			{
				return false;
			}

			return true;
		}
	}

    public class EventLogElement : ConfigurationElement
    {
        [ConfigurationProperty("level", IsRequired = true)]
        public string Level
        {
            get
            {
                return (string)this["level"];
            }
        }

        /// <summary>
        /// logName and appName become the EventLogAppender's LogName and ApplicationName.
        /// </summary>
        [ConfigurationProperty("logName", IsRequired = true)]
        public string LogName
        {
            get
            {
                return (string)this["logName"];
            }
        }

        [ConfigurationProperty("appName", IsRequired = true)]
        public string ApplicationName
        {
            get
            {
                return (string)this["appName"];
            }
        }

        /// <summary>
        /// All three attributes must be non-empty. Unlike the other elements, this one has no name
        /// attribute.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(Level))
            {
                return false;
            }

            if (string.IsNullOrEmpty(LogName))
            {
                return false;
            }

            if (string.IsNullOrEmpty(ApplicationName))
            {
                return false;
            }

            return true;
        }
    }
}
