// Stand-in for Couchbase.Lite.DI, Couchbase.Lite.Support (Droid.Activate) and Couchbase.Lite.Logging: default directory from ONYX_DATA_DIR, console logger.
using System;
using System.Collections.Generic;
using System.IO;

namespace Couchbase.Lite.DI
{
    public interface IDefaultDirectoryResolver
    {
        string DefaultDirectory();
    }

    public static class Service
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>
        {
            { typeof(IDefaultDirectoryResolver), new DefaultDirectoryResolver() },
        };

        public static T GetInstance<T>() where T : class
        {
            lock (_services)
            {
                return _services.TryGetValue(typeof(T), out var service) ? (T)service : null;
            }
        }

        internal static void Register<T>(T service) where T : class
        {
            lock (_services)
            {
                _services[typeof(T)] = service;
            }
        }
    }

    // The device's app storage: $ONYX_DATA_DIR, else <LocalApplicationData>/onyx.
    internal sealed class DefaultDirectoryResolver : IDefaultDirectoryResolver
    {
        public string DefaultDirectory()
        {
            var dir = Environment.GetEnvironmentVariable("ONYX_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                dir = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "onyx");
            }
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

namespace Couchbase.Lite.Support
{
    public static class Droid
    {
        // The Android context is only kept; the storage folder comes from the DI default directory resolver.
        public static void Activate(object context)
        {
            Context = context;
            DI.Service.Register<DI.IDefaultDirectoryResolver>(new DI.DefaultDirectoryResolver());
        }

        internal static object Context { get; private set; }

        // For the console host: true while live-query callbacks or replication passes are queued or running.
        public static bool Busy => Work.Pending > 0;
    }
}

namespace Couchbase.Lite.Logging
{
    public enum LogLevel
    {
        Debug,
        Verbose,
        Info,
        Warning,
        Error,
        None,
    }

    [Flags]
    public enum LogDomain
    {
        None = 0,
        All = 0x1F,
    }

    public interface ILogger
    {
        LogLevel Level { get; }
        void Log(LogLevel level, LogDomain domain, string message);
    }

    public sealed class Log
    {
        public ConsoleLogger Console { get; } = new ConsoleLogger();
    }

    // Writes to stderr messages at or above Level; LogLevel.None messages are never written.
    public sealed class ConsoleLogger : ILogger
    {
        public LogLevel Level { get; set; } = LogLevel.Warning;

        public void Log(LogLevel level, LogDomain domain, string message)
        {
            if (level == LogLevel.None || level < Level)
            {
                return;
            }
            System.Console.Error.WriteLine($"CouchbaseLite {level} {domain}: {message}");
        }
    }
}
