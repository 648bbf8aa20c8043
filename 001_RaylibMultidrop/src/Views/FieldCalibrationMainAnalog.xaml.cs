/*
 * Code-behind for the analog output field calibration control; its constructor only loads its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Raylib.Multidrop.Views
{
	public partial class FieldCalibrationMainAnalog : UserControl
	{
		public FieldCalibrationMainAnalog()
		{
			InitializeComponent();
		}

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }
	}
}
