// Stand-in for BepInEx's logging (ManualLogSource); lines go to the console the way BepInEx's console shows them.
using System;

namespace BepInEx.Logging;

public enum LogLevel
{
    Error = 2,
    Warning = 4,
    Info = 16,
}

public class LogEventArgs : EventArgs
{
    public LogEventArgs(object data, LogLevel level, ManualLogSource source)
    {
        Data = data;
        Level = level;
        Source = source;
    }

    public object Data { get; }
    public LogLevel Level { get; }
    public ManualLogSource Source { get; }

    // BepInEx's console format: level padded to 7, then the source.
    public override string ToString() => $"[{Level,-7}:{Source.SourceName,10}] {Data}";
}

public class ManualLogSource
{
    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    public string SourceName { get; }

    /// <summary>Raised for each line, so a host or test can watch the log besides the console.</summary>
    public event EventHandler<LogEventArgs>? LogEvent;

    public void Log(LogLevel level, object data)
    {
        var args = new LogEventArgs(data, level, this);
        Console.Out.WriteLine(args.ToString());
        LogEvent?.Invoke(this, args);
    }

    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogInfo(object data) => Log(LogLevel.Info, data);
}
