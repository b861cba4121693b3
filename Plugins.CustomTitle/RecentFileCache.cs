using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

/// <summary>Remembers the document found for the current window until the window shows something else.</summary>
public class RecentFileCache
{
    private const int MaxJumpListFileRetries = 3;

    private ApplicationInfo window;
    private DocumentInfo document;
    private int jumpListFileRetries;

    public DocumentInfo GetOrClearFromCache(ApplicationInfo application)
    {
        if (IsSameWindow(application))
            return document;

        window = application;
        document = null;
        jumpListFileRetries = 0;
        return null;
    }

    public void Cache(ApplicationInfo application, DocumentInfo document)
    {
        window = application;
        this.document = document;
    }

    /// <summary>Counts a try to resolve the current window's file from the jump lists; true once the tries are used up.</summary>
    public bool CheckJumpListFileRetryExceeded(bool allowRetry)
    {
        return !allowRetry || ++jumpListFileRetries >= MaxJumpListFileRetries;
    }

    private bool IsSameWindow(ApplicationInfo application)
    {
        return window != null &&
               window.ProcessName == application.ProcessName &&
               window.ProcessId == application.ProcessId &&
               window.WindowTitle == application.WindowTitle;
    }
}
