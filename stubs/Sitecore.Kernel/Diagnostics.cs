// Stand-in for Sitecore.Kernel (host): Log (to Console.Error, last entries kept in memory) and Assert.
using System;
using System.Collections.Generic;

namespace Sitecore.Diagnostics
{
    public static class Log
    {
        private const int Kept = 1000;
        private static readonly List<string> entries = new List<string>();

        /// <summary>The last entries, oldest first, each "LEVEL message" plus ": exception" when one was given.</summary>
        public static string[] Entries { get { lock (entries) return entries.ToArray(); } }

        public static void Debug(string message, object owner) => Write("DEBUG", message, null, owner);
        public static void Info(string message, object owner) => Write("INFO", message, null, owner);
        public static void Warn(string message, object owner) => Write("WARN", message, null, owner);
        public static void Warn(string message, Exception exception, object owner) => Write("WARN", message, exception, owner);
        public static void Error(string message, object owner) => Write("ERROR", message, null, owner);
        public static void Error(string message, Exception exception, object owner) => Write("ERROR", message, exception, owner);

        private static void Write(string level, string message, Exception exception, object owner)
        {
            string entry = level + " " + message + (exception == null ? "" : ": " + exception);
            lock (entries)
            {
                entries.Add(entry);
                if (entries.Count > Kept) entries.RemoveAt(0);
            }
            string source = owner is Type t ? t.Name : owner?.GetType().Name;
            Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + entry + (source == null ? "" : " [" + source + "]"));
        }
    }

    public static class Assert
    {
        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null) throw new ArgumentNullException(argumentName);
        }

        public static void ArgumentNotNullOrEmpty(string argument, string argumentName)
        {
            if (argument == null) throw new ArgumentNullException(argumentName);
            if (argument.Length == 0) throw new ArgumentException("Empty strings are not allowed.", argumentName);
        }

        public static void ArgumentCondition(bool condition, string argumentName, string message)
        {
            if (!condition) throw new ArgumentException(message, argumentName);
        }

        public static void IsNotNull(object value, string message)
        {
            if (value == null) throw new InvalidOperationException(message + " is null.");
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition) throw new InvalidOperationException(message);
        }
    }
}

namespace Sitecore.Abstractions
{
    /// <summary>The injectable log; writes through Sitecore.Diagnostics.Log.</summary>
    public class BaseLog
    {
        /// <summary>
        /// Always true in this stub, so nothing here skips debug output; in the host the value
        /// follows its logging configuration.
        /// </summary>
        public virtual bool IsDebugEnabled => true;
        public virtual void Debug(string message, object owner) => Diagnostics.Log.Debug(message, owner);
        public virtual void Info(string message, object owner) => Diagnostics.Log.Info(message, owner);
        public virtual void Warn(string message, object owner) => Diagnostics.Log.Warn(message, owner);
        public virtual void Warn(string message, Exception exception, object owner) => Diagnostics.Log.Warn(message, exception, owner);
        public virtual void Error(string message, object owner) => Diagnostics.Log.Error(message, owner);
        public virtual void Error(string message, Exception exception, object owner) => Diagnostics.Log.Error(message, exception, owner);
    }

    /// <summary>The injectable settings; reads through Sitecore.Configuration.Settings.</summary>
    public class BaseSettings
    {
        public virtual string GetSetting(string name, string defaultValue) => Configuration.Settings.GetSetting(name, defaultValue);
        public virtual string GetConnectionString(string name) => Configuration.Settings.GetConnectionString(name);
    }
}
