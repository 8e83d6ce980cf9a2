/*
 * Turns a bool into its opposite in both directions, so a bound bool can be shown or edited as its
 * negation.
 */
namespace ScratchMap.Infrastructure
{
public class InverseBoolConverter : Xamarin.Forms.IValueConverter
{
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return !(bool)value;
    }
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return !(bool)value;
    }
}
}
