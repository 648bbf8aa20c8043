/*
 * Code-behind for the fiber-optic code entry control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Raylib.Multidrop.ViewModels;

namespace Raylib.Multidrop.Views
{
	public partial class FiberOpticCodeEntry : UserControl
	{
        public FiberOpticCodeEntry()
		{
			InitializeComponent();
		}
	}
}
