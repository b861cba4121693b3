using System;
using System.Collections.Generic;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.All)]
    public class AutoCADRetriever : DocumentRetreiverBase
    {
        private const uint RpcErrorCode = 2147549450u;

        private readonly Dictionary<string, DocumentInfo> knownDocuments = new Dictionary<string, DocumentInfo>();

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            string processName = application.ProcessName;

            return string.Equals(processName, "acad", StringComparison.OrdinalIgnoreCase);
        }
    }
}
