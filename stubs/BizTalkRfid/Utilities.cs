// Stand-in for the BizTalk RFID SDK (Microsoft.SensorServices.Rfid.Utilities): logging and hex helpers,
// written from the provider's calls only.
using System;
using System.IO;
using System.Text;

namespace Microsoft.SensorServices.Rfid.Utilities
{
    /// <summary>Log levels, from the least to the most detailed.</summary>
    public enum LogLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        INFO = Info,
        Detailed = 4,
        Fine = 5,
        Verbose = 6,
        Debug = 7,
        Trace = 8
    }

    /// <summary>The level a file logger is created with.</summary>
    public class Level
    {
        private readonly LogLevel value;

        public Level(LogLevel value)
        {
            this.value = value;
        }

        public LogLevel Value
        {
            get { return value; }
        }
    }

    public interface ILogger
    {
        LogLevel CurrentLevel { get; }
        void Error(string message, params object[] args);
        void Warning(string message, params object[] args);
        void Info(string message, params object[] args);
        void Verbose(string message, params object[] args);
        void Fatal(string message, params object[] args);
    }

    /// <summary>A logger that writes each line to a TextWriter.</summary>
    public class StreamLogger : ILogger
    {
        private readonly TextWriter writer;
        private readonly LogLevel level;
        private readonly string component;

        public StreamLogger(TextWriter writer, LogLevel level)
            : this(writer, level, "")
        {
        }

        protected StreamLogger(TextWriter writer, LogLevel level, string component)
        {
            this.writer = writer;
            this.level = level;
            this.component = component;
        }

        public LogLevel CurrentLevel
        {
            get { return level; }
        }

        public void Error(string message, params object[] args) { Write(LogLevel.Error, message, args); }
        public void Warning(string message, params object[] args) { Write(LogLevel.Warning, message, args); }
        public void Info(string message, params object[] args) { Write(LogLevel.Info, message, args); }
        public void Verbose(string message, params object[] args) { Write(LogLevel.Verbose, message, args); }
        public void Fatal(string message, params object[] args) { Write(LogLevel.Error, message, args); }

        private void Write(LogLevel messageLevel, string message, object[] args)
        {
            if (messageLevel > level)
            {
                return;
            }
            string text = message;
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(message, args);
                }
                catch (FormatException)
                {
                }
            }
            lock (writer)
            {
                writer.WriteLine("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, messageLevel, component, text);
                writer.Flush();
            }
        }

        /// <summary>Keeps a copy of an existing log as "path.bak" before it is overwritten.</summary>
        public static void BackupLog(string path)
        {
            if (File.Exists(path))
            {
                File.Copy(path, path + ".bak", true);
            }
        }
    }

    /// <summary>A logger that writes to a file stream, each line tagged with its component.</summary>
    public class FileLogger : StreamLogger
    {
        private readonly StreamWriter streamWriter;

        public FileLogger(string component, Level level, Stream stream)
            : this(component, level, new StreamWriter(stream, Encoding.UTF8))
        {
        }

        private FileLogger(string component, Level level, StreamWriter writer)
            : base(writer, level.Value, "[" + component + "] ")
        {
            streamWriter = writer;
        }

        public void Close()
        {
            streamWriter.Close();
        }
    }

    public static class HexUtilities
    {
        public static string HexEncode(byte[] data)
        {
            if (data == null)
            {
                return "";
            }
            StringBuilder hex = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                hex.Append(b.ToString("X2"));
            }
            return hex.ToString();
        }

        public static byte[] HexDecode(string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new FormatException("Hex string of odd length: " + hex);
            }
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return data;
        }
    }
}
