/*
 * Fails a WPF binding value that is null or whose string form is empty, giving a "Field is
 * required" message; any other value passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(
            object? value,
            CultureInfo cultureInfo
        )
        {
            var result = new ValidationResult(value != null, null);

            // Null is mapped to an empty string, so null values also get the message.
            if ((value ?? string.Empty).ToString()?.Length <= 0)
            {
                result = new ValidationResult(false, "Field is required");
            }

            return result;
        }
    }
}
