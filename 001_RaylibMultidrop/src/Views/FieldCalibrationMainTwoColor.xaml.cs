/*
 * Code-behind for the two-color field calibration page; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Raylib.Multidrop.Views
{
	public partial class FieldCalibrationMainTwoColor : Page
	{
		public FieldCalibrationMainTwoColor()
		{
			InitializeComponent();
		}
	}
}
