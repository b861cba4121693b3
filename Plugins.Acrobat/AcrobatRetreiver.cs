using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

namespace Plugins.Acrobat
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.UntilProcessExits)]
    public class AcrobatRetreiver : DocumentRetreiverBase
    {
        private bool onError = false;
        private string lastTitle = null;
        private DocumentInfo lastDocumentInfo = null;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            return string.Equals(application.ProcessName, "AcroRd32", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
        {
            if(onError)
            {
                return null;
            }

            if(lastTitle != application.WindowTitle)
            {
                lastDocumentInfo = GetDocumentInfo();
            }

            lastTitle = application.WindowTitle;

            return lastDocumentInfo;
        }

        private DocumentInfo GetDocumentInfo()
        {
            #region Local variables

            object acroApp = null;
            object avDoc = null, pdDoc = null, jsObject = null;
            DocumentInfo result = null;

            #endregion

            try
            {
                acroApp = Activator.CreateInstance(Type.GetTypeFromProgID("AcroExch.App"));
                avDoc = InvokeComMethod(acroApp, "GetActiveDoc", BindingFlags.InvokeMethod);
                pdDoc = InvokeComMethod(avDoc, "GetPDDoc", BindingFlags.InvokeMethod);
                jsObject = InvokeComMethod(pdDoc, "GetJSObject", BindingFlags.InvokeMethod);
                object value = InvokeComMethod(jsObject, "path", BindingFlags.GetProperty);

                if(value != null)
                {
                    string documentPath = value.ToString();
                    if(documentPath.StartsWith(@"/"))
                    {
                        // Convert "/c/Path" to "c:/Path", and "/server/share/Path" to "//server/share/Path"
                        documentPath = documentPath.IndexOf('/', 1) == 2
                            ? documentPath.Substring(1, 1) + ":" + documentPath.Substring(2)
                            : "/" + documentPath;

                        // Convert "/" to "\"
                        documentPath = documentPath.Replace('/', '\\');

                        result = new DocumentInfo
                        {
                            DocumentGroupName = Path.GetFileName(documentPath),
                            DocumentName = documentPath,
                            DocumentType = "Adobe Reader"
                        };
                    }
                }
            }
            catch(Exception ex)
            {
                ApplicationLog.WriteError(ex);
                onError = true;
            }
            finally
            {
                if(jsObject != null)
                {
                    Marshal.ReleaseComObject(jsObject);
                }

                if(pdDoc != null)
                {
                    Marshal.ReleaseComObject(pdDoc);
                }

                if(avDoc != null)
                {
                    Marshal.ReleaseComObject(avDoc);
                }

                if(acroApp != null)
                {
                    Marshal.ReleaseComObject(acroApp);
                }
            }

            return result;
        }

        private static object InvokeComMethod(object comObject, string methodName, BindingFlags flags, params object[] args)
        {
            return comObject?.GetType().InvokeMember(
                methodName,
                flags,
                null,
                comObject,
                args);
        }
    }
}
