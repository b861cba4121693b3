/*
 * Watches one file path and raises Changed when that file is created, changed, deleted or renamed,
 * or when its containing directory is renamed to or from its name while holding the file. Two
 * FileSystemWatcher instances sit on the directory above the file's directory, with subdirectories
 * included: one filtered to the file name for content events, one unfiltered for renames. Start
 * rebuilds both through Stop under a shared lock.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle;

public class CustomTitleFileWatcher
{
    public CustomTitleFileWatcher(string path)
    {
        filePath = path;
        fileName = Path.GetFileName(path);
        directoryName = Path.GetDirectoryName(path);
        // Watching one level higher puts the file's own directory among the watched entries, so
        // renaming that directory raises an event.
        parentDirectoryName = Path.GetDirectoryName(directoryName);
    }

    /// <summary>
    /// The empty delegate means InvokeChanged can raise the event without a null check.
    /// </summary>
    public event EventHandler Changed = delegate { };

    public void Start()
    {
        lock (syncRoot)
        {
            try
            {
                // Calling Stop first means a repeated Start disposes the earlier watchers before
                // creating new ones.
                Stop();
                directoryWatcher = new FileSystemWatcher(parentDirectoryName, fileName);
                subDirectoryWatcher = new FileSystemWatcher(parentDirectoryName);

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
                // Errors such as a missing directory are logged and swallowed; Start never
                // rethrows.
                ApplicationLog.WriteError(ex);
            }
        }
    }

    public void Stop()
    {
        lock (syncRoot)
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
        lock (syncRoot)
        {
            // The null check drops events that arrive after Stop. The case-insensitive full-path
            // match ignores same-named files in other subdirectories.
            if (directoryWatcher != null && string.Compare(e.FullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                InvokeChanged();
            }
        }
    }

    private void OnRenamed(object source, RenamedEventArgs e)
    {
        // Fires when the watched directory is renamed away from or onto its name and the renamed
        // folder holds the file, or when the file itself is renamed from or to the watched path.
        if (string.Compare(e.OldFullPath, directoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)) ||
            string.Compare(e.FullPath, directoryName, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(e.FullPath, fileName)) ||
            string.Compare(e.OldFullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0 ||
            string.Compare(e.FullPath, filePath, StringComparison.OrdinalIgnoreCase) == 0)
        {
            InvokeChanged();
        }
    }

    private void InvokeChanged()
    {
        // When called from OnChanged, handlers run while syncRoot is still held.
        Changed(this, EventArgs.Empty);
    }

    private readonly object syncRoot = new object();

    private FileSystemWatcher directoryWatcher;

    private FileSystemWatcher subDirectoryWatcher;

    private readonly string filePath;

    private readonly string fileName;

    private readonly string directoryName;

    private readonly string parentDirectoryName;
}
