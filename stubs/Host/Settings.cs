// Stand-in for the host program: settings, translation, time and other services the parts ask for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using Newtonsoft.Json;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettings
    {
        public string CurrentUsername { get; set; } = Environment.UserName;

        /// <summary>When a day starts, counted from midnight.</summary>
        public TimeSpan DayStartShift { get; set; }

        public GlobalAppSettings GetSnapshot() => (GlobalAppSettings)MemberwiseClone();

        public TimeSpan GetDayStartShiftAsTimeSpan() => DayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.DayStartShift
{
    using Finkit.ManicTime.Plugins;

    public static class DayStartShiftExtensions
    {
        /// <summary>When day number <paramref name="date"/> starts.</summary>
        public static DateTime AsStartDateTime(this int date, TimeSpan dayStartShift) =>
            ManicTimeDateTimeHelper.GetDateTimeFromDate(date).Add(dayStartShift);

        /// <summary>The day number <paramref name="time"/> falls on, days starting at <paramref name="dayStartShift"/>.</summary>
        public static int AsStartDate(this DateTime time, TimeSpan dayStartShift) =>
            ManicTimeDateTimeHelper.GetDateFromDateTime(time.GetShiftedTime(dayStartShift));

        /// <summary>The calendar day number of <paramref name="time"/>.</summary>
        public static int FromUnshiftedDateTime(this DateTime time) => ManicTimeDateTimeHelper.GetDateFromDateTime(time);

        /// <summary>The time on a clock whose days start at midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time.Subtract(dayStartShift);
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }

    public class DelegateCommand
    {
        private readonly Action execute;

        public DelegateCommand(Action execute) => this.execute = execute;

        public bool CanExecute { get; set; }

        public void Execute() => execute();
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    public static class JsonSettings
    {
        public static JsonSerializerSettings Default { get; } = new JsonSerializerSettings();
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        /// <summary>Runs <paramref name="action"/> on the thread pool; an exception it throws is logged.</summary>
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Logging.ApplicationLog.WriteError(ex);
            }
        });
    }

    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte red, byte green, byte blue) => red << 16 | green << 8 | blue;
    }

    public static class EnumerableHelper
    {
        public static void Each<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class ColorStringExtensions
    {
        /// <summary>"#rrggbb" as 0xrrggbb.</summary>
        public static int ToRgb(this string color) => int.Parse(color.TrimStart('#'), NumberStyles.HexNumber) & 0xFFFFFF;

        /// <summary>"#rrggbb" as an opaque 0xffrrggbb.</summary>
        public static int ToArgb(this string color) => unchecked((int)0xFF000000) | color.ToRgb();
    }

    public static class DateTimeFormatExtensions
    {
        public static string FormatIso8601(this DateTimeOffset time) => time.ToString("o", CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string text);
        string GetTranslation(Type resources);
    }

    /// <summary>"[trans:Key]Text" gives Text; the stand-in has no other languages.</summary>
    public class Translator : ITranslator
    {
        public string GetTranslation(string text) =>
            text != null && text.StartsWith("[trans:") && text.IndexOf(']') is var end && end > 0 ? text.Substring(end + 1) : text;

        /// <summary>The "Description" string of a part's resources.</summary>
        public string GetTranslation(Type resources) => new ResourceManager(resources).GetString("Description");
    }

    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    /// <summary>The stand-in has no translation tables: a key translates to itself.</summary>
    public class Translation
    {
        public static Translation Current { get; } = new Translation();

        public string this[string key] => key;
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    public interface IPE
    {
    }

    public class PE : IPE
    {
    }
}

namespace Finkit.ManicTime.Shared.Platforms
{
    public static class ResourceDirs
    {
        public static string GetImagesDirWithTrailingSlash() => Path.Combine(AppContext.BaseDirectory, "Images") + Path.DirectorySeparatorChar;
    }
}

namespace BusinessLogic
{
    /// <summary>The host's Google sign-in client and API address: settings GOOGLE_CALENDAR_CLIENT_ID, _CLIENT_SECRET, _BASE_URI.</summary>
    public static class GoogleCalendarSettings
    {
        public static string ClientId => Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_CLIENT_ID") ?? "";
        public static string ClientSecret => Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_CLIENT_SECRET") ?? "";
        public static string BaseUri => Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI") ?? "https://www.googleapis.com/calendar/v3/";
    }

    public static class Client
    {
        public static string Name => Environment.GetEnvironmentVariable("CLIENT_NAME") ?? "ClientPlugins";
    }
}
