/*
 * Reports an application as Private when its latest browser message is flagged private, and as
 * Normal otherwise.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking; 
 
namespace Plugins.Socket; 
 
public class SocketStatusProvider : IApplicationStatusProvider 
{ 
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle) 
    { 
        return DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId) ?
            ApplicationStatus.Private : 
            ApplicationStatus.Normal; 
    } 
}
