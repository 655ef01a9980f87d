/*
 * Maps a bound value to Visible only when it is a string with at least one non-whitespace
 * character, and to Collapsed otherwise.
 */
namespace Velrero.Client.Pages.Laboratory
{
    public sealed class EmptyStringToVisibilityConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(
            object value,
            System.Type targetType,
            object parameter,
            string language)
        {
            // Null, non-string values, "" and "   " all give Collapsed.
            if (value is string text && !string.IsNullOrWhiteSpace(text))
            {
                return Microsoft.UI.Xaml.Visibility.Visible;
            }

            return Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        public object ConvertBack(
            object value,
            System.Type targetType,
            object parameter,
            string language)
        {
            // Returns an empty string whatever value is passed back.
            return string.Empty;
        }
    }
}
