/*
 * Tests LogHelper end to end by writing a configuration file per case, starting a fresh AppDomain
 * on it and having a Worker inside that domain log at every level. Each test then checks the real
 * outputs: log files in a per-run temp folder, messages taken by an in-process SMTP listener,
 * event log entries stored as files, or the filter on log4net's root appender. Because a domain
 * reads its section once, a case that needs a different section builds a new Worker rather than
 * reusing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Filter;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Leap.Logging.Tests
{
    /// <summary>
    /// Does the logging inside an AppDomain whose configuration file holds the section under test,
    /// since LogHelper reads its section once per AppDomain.
    /// </summary>
    public class Worker : MarshalByRefObject
    {
        public void LogEach(string loggerName)
        {
            // A null name takes the type-based logger, whose entries are named by Worker's full
            // type name, as the loggers test checks.
            var log = loggerName == null ? LogHelper.GetLogger(typeof(Worker)) : LogHelper.GetLogger(loggerName);
            log.Debug("debug entry");
            log.Info("info entry");
            log.Warn("warn entry");
            log.Error("error entry");
            log.Fatal("fatal entry");
        }

        public void LogException()
        {
            LogHelper.GetLogger(typeof(Worker)).Error("failed entry", new InvalidOperationException("boom"));
        }

        public string DebugOutputLevel()
        {
            // The returned logger is discarded; the call makes LogHelper apply its section in this
            // domain before the root's appenders are read.
            LogHelper.GetLogger("debug");
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            // Single throws unless the root holds exactly one debug output appender, so a missing
            // or duplicate appender fails the test.
            var appender = root.Appenders.OfType<OutputDebugStringAppender>().Single();
            // The filter head is cast to a level range filter, and the name of its lower bound,
            // for example INFO for level info, is what the test compares.
            return ((LevelRangeFilter)appender.FilterHead).LevelMin.Name;
        }
    }

    public class LoggingTests
    {
        private const string Separator = "**************************************************************************";
        private const string InvalidEmailLogger = "<emailLogger name=\"mail\" sender=\"a@example.com\" receiver=\"b@example.com\" smtpServer=\"localhost\" port=\"0\" subject=\"s\" level=\"error\"/>";
        private static readonly string NL = Environment.NewLine;
        /// <summary>
        /// A fresh folder per run keeps files from earlier runs out of the content and existence
        /// checks.
        /// </summary>
        private static readonly string Dir = Path.Combine(Path.GetTempPath(), "leap-logging-" + Guid.NewGuid().ToString("N"));
        private static readonly string EventLogDir = Path.Combine(Dir, "eventlog");

        static LoggingTests()
        {
            Directory.CreateDirectory(Dir);
            // Environment variables are process-wide, so setting this before any test domain
            // starts lets every domain see it, and event log entries land as files under
            // EventLogDir, where EventLogEntries reads them.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDir);
        }

        /// <summary>
        /// Writes a config file with the given section elements (no section at all for null) and
        /// returns a Worker in a new AppDomain that reads it.
        /// </summary>
        private static Worker InDomain(string elements)
        {
            // The pattern starts and ends each message with a newline, so a kept entry reads as
            // separator, newline, "WARN plain HOST: warn entry", newline, separator.
            var section = elements == null ? "" :
                "<leap.logging pattern=\"%newline%level %logger %property{MachineName}: %message%newline\">" + elements + "</leap.logging>";
            // A unique file name per call keeps domains from sharing a config, and the same path
            // serves as the new domain's friendly name.
            var config = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><configSections>" +
                "<section name=\"leap.logging\" type=\"Leap.Logging.Configuration.LeapLoggingConfiguration, Leap.Logging\"/>" +
                "</configSections>" + section + "</configuration>");
            // Sharing the base directory lets the new domain load this test assembly and
            // Leap.Logging.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            var domain = AppDomain.CreateDomain(config, null, setup);
            // Worker derives from MarshalByRefObject, so this returns a proxy and its calls run
            // inside the new domain.
            return (Worker)domain.CreateInstanceAndUnwrap(typeof(Worker).Assembly.FullName, typeof(Worker).FullName);
        }

        /// <summary>
        /// maxSize defaults to 0, which the non-rolling cases pass unchanged.
        /// </summary>
        private static string FileLogger(string file, bool rolling, string level, int maxSize = 0)
        {
            return string.Format("<fileLogger name=\"file\" file=\"{0}\" maxSize=\"{1}\" enableRolling=\"{2}\" level=\"{3}\"/>",
                file, maxSize, rolling ? "true" : "false", level);
        }

        private static string[] EventLogEntries(string logName)
        {
            var folder = Path.Combine(EventLogDir, logName);
            // A missing folder yields an empty array, so a count taken before any entry exists is
            // zero.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToArray() : new string[0];
        }

        [Fact]
        public void PlainFileHoldsFramedEntriesFromItsLevelUp()
        {
            var file = Path.Combine(Dir, "plain.log");
            // With level warn, only the warn, error and fatal entries of the five should reach the
            // file.
            InDomain(FileLogger(file, false, "warn")).LogEach("plain");

            var text = File.ReadAllText(file);
            foreach (var level in new[] { "WARN", "ERROR", "FATAL" })
            {
                // Each kept entry must appear framed between two separator lines, with its level,
                // logger name, machine name and message.
                Assert.Contains(Separator + NL + level + " plain " + Environment.MachineName + ": " + level.ToLower() + " entry" + NL + Separator, text);
            }
            Assert.DoesNotContain("info entry", text);
            Assert.DoesNotContain("debug entry", text);
        }

        [Fact]
        public void RollingFileRollsAndKeepsConfiguredBackups()
        {
            var file = Path.Combine(Dir, "rolling.log");
            // A 400-byte limit holds only a few separator-framed entries, so 20 entries (five
            // rounds of info through fatal) force several rolls.
            var worker = InDomain(FileLogger(file, true, "info", 400));
            for (var i = 0; i < 5; i++)
            {
                worker.LogEach("rolling");
            }

            // Without maxBackups two backups are kept: .1 and .2 exist, but .3 does not.
            Assert.True(File.Exists(file + ".1"));
            Assert.True(File.Exists(file + ".2"));
            Assert.False(File.Exists(file + ".3"));
            // The newest entries stay in the base file, so the last fatal entry is found there.
            Assert.Contains("fatal entry", File.ReadAllText(file));
            Assert.DoesNotContain(new[] { file, file + ".1", file + ".2" }, f => File.ReadAllText(f).Contains("debug entry"));

            var three = Path.Combine(Dir, "three.log");
            // The same run with maxBackups 3 must keep a third backup and no fourth.
            worker = InDomain(FileLogger(three, true, "info", 400).Replace("/>", " maxBackups=\"3\"/>"));
            for (var i = 0; i < 5; i++)
            {
                worker.LogEach("rolling");
            }

            Assert.True(File.Exists(three + ".3"));
            Assert.False(File.Exists(three + ".4"));
        }

        [Fact]
        public void EmailLoggerSendsEntriesFromItsLevelUp()
        {
            // Port 0 asks the system for a free port, which is read back from LocalEndpoint after
            // Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var messages = new List<string>();
            // A background thread, so a blocked accept cannot keep the test process alive.
            new Thread(() => ServeSmtp(listener, messages)) { IsBackground = true }.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            InDomain("<emailLogger name=\"mail\" sender=\"app@example.com\" receiver=\"ops@example.com\" smtpServer=\"localhost\" port=\"" + port +
                "\" subject=\"Leap alert\" level=\"error\"/>").LogEach("mail");
            // Stopping makes the pending accept throw, which ends ServeSmtp; the checks below
            // assume both sends finished before LogEach returned.
            listener.Stop();

            lock (messages)
            {
                // Level error lets through only the error and fatal entries, one message each.
                Assert.Equal(2, messages.Count);
                var first = messages[0];
                Assert.Contains("From: app@example.com", first);
                Assert.Contains("To: ops@example.com", first);
                Assert.Contains("Subject: Leap alert", first);
                // Headers end at the first blank line; the rest is the body, Base64 of the UTF-8
                // entry text.
                var body = first.Substring(first.IndexOf(NL + NL, StringComparison.Ordinal));
                Assert.Contains("ERROR mail " + Environment.MachineName + ": error entry", Encoding.UTF8.GetString(Convert.FromBase64String(body.Trim())));
            }
        }

        /// <summary>
        /// Answers just enough SMTP to take each message, until the listener is stopped.
        /// </summary>
        private static void ServeSmtp(TcpListener listener, List<string> messages)
        {
            try
            {
                // Clients are served one at a time until Stop makes AcceptTcpClient throw a
                // SocketException, which is caught below to end the thread quietly.
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        writer.WriteLine("220 localhost");
                        // Null means command mode; a builder means the lines of a DATA section are
                        // being collected.
                        StringBuilder data = null;
                        string line;
                        // A QUIT command or a closed stream ends the session.
                        while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                        {
                            if (data == null)
                            {
                                // Any command other than DATA, such as EHLO or MAIL FROM, gets a
                                // plain 250 reply; DATA gets 354 and starts collecting.
                                writer.WriteLine(line.StartsWith("DATA") ? "354 go on" : "250 OK");
                                data = line.StartsWith("DATA") ? new StringBuilder() : null;
                            }
                            else if (line == ".")
                            {
                                // A lone dot ends the message; the lock guards the list against
                                // the test thread reading it.
                                lock (messages)
                                {
                                    messages.Add(data.ToString());
                                }
                                data = null;
                                writer.WriteLine("250 OK");
                            }
                            else
                            {
                                // Lines are rejoined with the platform newline so that the test's
                                // blank-line search with NL finds the end of the headers.
                                data.Append(line).Append(NL);
                            }
                        }
                        writer.WriteLine("221 bye");
                    }
                }
            }
            catch (SocketException)
            {
            }
        }

        [Fact]
        public void EventLoggerWritesEntriesFromItsLevelUp()
        {
            InDomain("<eventLogger level=\"error\" logName=\"LeapTests\" appName=\"LeapTestApp\"/>").LogEach("events");

            var entries = EventLogEntries("LeapTests");
            // Each event log entry file carries a Source line with the configured appName.
            Assert.Contains(entries, e => e.Contains("Source: LeapTestApp") && e.Contains("error entry"));
            Assert.DoesNotContain(entries, e => e.Contains("warn entry"));
        }

        [Fact]
        public void DebugOutputLoggerFiltersAtItsLevel()
        {
            // Level info must become a range filter whose minimum is INFO.
            Assert.Equal("INFO", InDomain("<debugOutputLogger name=\"debug\" level=\"info\"/>").DebugOutputLevel());
        }

        [Fact]
        public void EntriesNameTheirLoggerMachineAndException()
        {
            var file = Path.Combine(Dir, "loggers.log");
            var worker = InDomain(FileLogger(file, false, "debug"));
            // A null name logs through the type-based logger.
            worker.LogEach(null);
            worker.LogEach("named.logger");
            worker.LogException();

            var text = File.ReadAllText(file);
            Assert.Contains("DEBUG " + typeof(Worker).FullName + " " + Environment.MachineName + ": debug entry", text);
            Assert.Contains("FATAL named.logger " + Environment.MachineName + ": fatal entry", text);
            // The exception text follows the closing separator directly, with no newline between
            // them.
            Assert.Contains("failed entry" + NL + Separator + "System.InvalidOperationException: boom", text);
        }

        [Fact]
        public void FailuresAreReportedAndNothingThrows()
        {
            // Elements with empty file, logName or name values, plus the email logger on port 0.
            var allInvalid = "<fileLogger name=\"file\" file=\"\" maxSize=\"0\" enableRolling=\"false\" level=\"warn\"/>" +
                InvalidEmailLogger +
                "<eventLogger level=\"error\" logName=\"\" appName=\"LeapTestApp\"/><debugOutputLogger name=\"\" level=\"info\"/>";
            // Null writes no section at all; both cases must log without throwing.
            foreach (var elements in new[] { null, allInvalid })
            {
                var before = EventLogEntries("Application").Length;
                var worker = InDomain(elements);
                worker.LogEach("failing");
                worker.LogException();
                // Each case must add exactly one Application event log entry, which reports the
                // failure.
                Assert.Equal(before + 1, EventLogEntries("Application").Length);
            }
        }

        [Fact]
        public void InvalidElementsAreSkippedAndLevelsMatchInAnyCase()
        {
            var upper = Path.Combine(Dir, "upper.log");
            // Upper-case WARN must match like warn, and the invalid email element beside it must
            // not stop the file logger.
            InDomain(FileLogger(upper, false, "WARN") +
                InvalidEmailLogger).LogEach("upper");
            var text = File.ReadAllText(upper);
            Assert.Contains("warn entry", text);
            Assert.DoesNotContain("info entry", text);

            var unknown = Path.Combine(Dir, "unknown.log");
            // An unrecognised level such as verbose lets debug entries through.
            InDomain(FileLogger(unknown, true, "verbose", 1000000)).LogEach("unknown");
            Assert.Contains("debug entry", File.ReadAllText(unknown));
        }
    }
}
