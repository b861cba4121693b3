// Stand-in for the host program: its log.
using System;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception ex) => Console.Error.WriteLine("error: " + ex);
    }
}
