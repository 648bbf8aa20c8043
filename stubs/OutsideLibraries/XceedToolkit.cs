// Stand-in for the Xceed Extended WPF Toolkit: BusyIndicator (content shown with a busy flag),
// ColorItem (a named colour of a colour picker list) and DoubleUpDown/IntegerUpDown (number entry).
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, (d, e) => ((UIElement)d).IsEnabled = !(bool)e.NewValue));

        public bool IsBusy { get { return (bool)GetValue(IsBusyProperty); } set { SetValue(IsBusyProperty, value); } }
    }

    /// <summary>
    /// A text box for a number: Value follows the text while it reads as a number in the current
    /// culture, and a Value set from outside is shown as text.
    /// </summary>
    public abstract class NumericUpDown<T> : TextBox where T : struct
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(NumericUpDown<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((NumericUpDown<T>)d).showValue()));

        public T? Value { get { return (T?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        protected abstract T? Parse(string text);

        private void showValue()
        {
            if (!Equals(Parse(Text), Value))
                Text = string.Format(CultureInfo.CurrentCulture, "{0}", Value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Value = Parse(Text);
        }
    }

    public class DoubleUpDown : NumericUpDown<double>
    {
        protected override double? Parse(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ? value : (double?)null;
        }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        protected override int? Parse(string text)
        {
            int value;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value) ? value : (int?)null;
        }
    }

    public class ColorItem
    {
        // Color lives in PresentationCore: kept as object so the list loads without it.
        private readonly object color;

        public ColorItem(Color? color, string name) { this.color = color; }

        public Color? Color { get { return (Color?)color; } }
    }
}
