using System;
using System.IO;
using System.Threading;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
    public CustomTitleFileWatcher(string path)
    {
        item = new object();
        changed = delegate
        {
        };
        oldFile = path;
        fileName = Path.GetFileName(path);
        directoryName = Path.GetDirectoryName(path);
        destination = Path.GetDirectoryName(directoryName);
    }

    public event EventHandler Changed
    {
        add
        {
            EventHandler eventHandler = changed;
            EventHandler eventHandler2;

            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange(ref changed, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
        remove
        {
            EventHandler eventHandler = changed;
            EventHandler eventHandler2;

            do
            {
                eventHandler2 = eventHandler;
                EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                eventHandler = Interlocked.CompareExchange(ref changed, value2, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }
    }

    public void Start()
    {
        lock (item)
        {
            try
            {
                Stop();
                directoryWatcher = new FileSystemWatcher(destination, fileName);
                subDirectoryWatcher = new FileSystemWatcher(destination);

                subDirectoryWatcher.Renamed += OnRenamed;
                directoryWatcher.Renamed += OnRenamed;

                directoryWatcher.Changed += OnChanged;
                directoryWatcher.Created += OnChanged;
                directoryWatcher.Deleted += OnChanged;

                directoryWatcher.EnableRaisingEvents = true;
                directoryWatcher.IncludeSubdirectories = true;

                subDirectoryWatcher.EnableRaisingEvents = true;
                subDirectoryWatcher.IncludeSubdirectories = true;
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }

    public void Stop()
    {
        lock (item)
        {
            if (directoryWatcher != null)
            {
                directoryWatcher.EnableRaisingEvents = false;
                directoryWatcher.Deleted -= OnChanged;
                directoryWatcher.Created -= OnChanged;
                directoryWatcher.Renamed -= OnRenamed;
                directoryWatcher.Changed -= OnChanged;
                directoryWatcher.Dispose();
                directoryWatcher = null;
            }

            if (subDirectoryWatcher != null)
            {
                subDirectoryWatcher.EnableRaisingEvents = false;
                subDirectoryWatcher.Renamed -= OnRenamed;
                subDirectoryWatcher.Dispose();
                subDirectoryWatcher = null;
            }
        }
    }

    private void OnChanged(object source, FileSystemEventArgs e)
    {
        lock (item)
        {
            if (directoryWatcher != null && string.Compare(e.FullPath, oldFile, StringComparison.OrdinalIgnoreCase) == 0)
            {
                InvokeChanged();
            }
        }
    }

    private void OnRenamed(object source, RenamedEventArgs e)
    {
        if (string.Compare(e.OldFullPath, directoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)) ||
            string.Compare(e.FullPath, directoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)) ||
            string.Compare(e.OldFullPath, oldFile, StringComparison.OrdinalIgnoreCase) == 0 ||
            string.Compare(e.FullPath, oldFile, StringComparison.OrdinalIgnoreCase) == 0)
        {
            InvokeChanged();
        }
    }

    private void InvokeChanged()
    {
        changed(this, EventArgs.Empty);
    }

    private readonly object item;

    private EventHandler changed;

    private FileSystemWatcher directoryWatcher;

    private FileSystemWatcher subDirectoryWatcher;

    private readonly string oldFile;

    private readonly string fileName;

    private readonly string directoryName;

    private readonly string destination;
}
