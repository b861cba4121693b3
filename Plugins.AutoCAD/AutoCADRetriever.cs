/*
 * Reports the drawing open in AutoCAD as the document for a tracked acad window. Each lookup
 * attaches to the running AutoCAD COM object, reads the active document's full path and caches the
 * result under the window title. If the COM call fails with the specific error code below, the
 * last result cached for that title is returned, or null if there is none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.AutoCAD
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.All)]
    public class AutoCADRetriever : DocumentRetreiverBase
    {
        /// <summary>
        /// Matched after casting the exception's signed ErrorCode to uint.
        /// </summary>
        private const uint RpcErrorCode = 2147549450u;

        private readonly Dictionary<string, DocumentInfo> knownDocuments = new Dictionary<string, DocumentInfo>();

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            string processName = application.ProcessName;

            return string.Equals(processName, "acad", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            try
            {
                // The result is stored before it is returned, null included, so a later failure
                // for this title can fall back to it.
                return knownDocuments[application.WindowTitle] = GetActiveDocument();
            }
            catch (COMException ex) when ((uint)ex.ErrorCode == RpcErrorCode)
            {
                return knownDocuments.GetValueOrDefault(application.WindowTitle);
            }
        }

        private DocumentInfo GetActiveDocument()
        {
            dynamic application = null;
            try
            {
                application = MarshalEx.GetActiveObject("AutoCAD.Application");

                dynamic name = ReflectionDynamicWrapperExtension.AsReflectionDynamic(
                    ReflectionDynamicWrapperExtension.AsReflectionDynamic(application).ActiveDocument).FullName;

                // An empty path yields null, which the caller still caches.
                if (string.IsNullOrEmpty(name))
                    return null;
                return new DocumentInfo
                {
                    DocumentGroupName = Path.GetFileNameWithoutExtension(name),
                    DocumentName = name,
                    DocumentType = "AutoCAD",
                };
            }
            finally
            {
                // Released in finally so the reference is freed on both the return and the
                // exception paths.
                if (application != null)
                    Marshal.FinalReleaseComObject(application);
            }
        }
    }
}
