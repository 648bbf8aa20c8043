/*
 * Code-behind for the video settings control; its constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Raylib.Multidrop;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;

namespace Raylib.Multidrop.Views
{
	public partial class VideoViewSettingsNew : UserControl
	{
        public VideoViewSettingsNew()
		{
			InitializeComponent();
		}
	}
}
