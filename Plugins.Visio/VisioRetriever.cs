using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Visio
{
    
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.ImmediateCache)]
    public class VisioRetriever : DocumentRetreiverBase
    {
        private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
        private readonly Dictionary<string, DocumentInfo> _cachedDocuments = new Dictionary<string, DocumentInfo>();

        /// <summary>
        /// <para>
        /// Should return <c>true</c> if this retriever should be ran for the given process.
        /// </para>
        /// </summary>
        /// <param name="application">
        /// <para>
        /// The process for which to check.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// <c>true</c> if this retriever handles the given process and should be triggered; otherwise, <c>false</c>.
        /// </para>
        /// </returns>
        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "Visio", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            try
            {
                return _cachedDocuments[application.WindowTitle] = GetDocumentInfo();
            }
            catch (COMException ex) when ((uint)ex.ErrorCode == RPC_E_SERVERCALL_RETRYLATER)
            {
                return _cachedDocuments.GetValueOrDefault(application.WindowTitle);
            }
        }

        DocumentInfo GetDocumentInfo()
        {
            DocumentInfo documentInfo = null;
            
            dynamic visio = null;
            try
            {
                visio = MarshalEx.GetActiveObject("Visio.Application");

                dynamic name = ReflectionDynamicWrapperExtension.AsReflectionDynamic(
                    ReflectionDynamicWrapperExtension.AsReflectionDynamic(visio).ActiveDocument).FullName;
                
                if (string.IsNullOrEmpty(name))
                    return null;
                documentInfo = new DocumentInfo
                {
                    DocumentGroupName = Path.GetFileNameWithoutExtension(name),
                    DocumentName = name,
                    DocumentType = "Visio",
                };
            }
            finally
            {
                if (visio != null)
                    Marshal.FinalReleaseComObject(visio);
            }

            return documentInfo;
        }
    }
}
