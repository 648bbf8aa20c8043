/*
 * Generic modal settings host. init picks a view by the runtime type of the given object, puts it
 * in settingsContent, sets the title and reports whether the type was recognized; unknown objects
 * are shown as raw content and init returns false. Video settings without a device first show a
 * connection picker limited to video devices, and HandleClosing carries the follow-up work to run
 * when that picker signals it is finished. Escape and the cancel button close the window, and
 * every close restarts polling when the edited object is a graph, digital value, video or alarm
 * view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.Properties;
using Raylib.Multidrop.model;
using System.ComponentModel;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.Views
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Set only by the video branches of init, and run by contentFinishedEventHandler before
        /// the dialog result is settled.
        /// </summary>
        Action HandleClosing;
        /// <summary>
        /// Assigned only in the digital value and graph branches. The other branches use locals
        /// named view, so the size adjustments in applyViewMinimumSize and Window_Loaded apply only
        /// to those two views.
        /// </summary>
        UserControl view;
        private Object _viewModel;

        public SettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// openSub matters only for a video view model that already has a device: it opens the
        /// connection picker instead of the video settings.
        /// </summary>
        public Boolean init(Object dataContext, Boolean openSub = false)
        {
            _viewModel = dataContext;
            DataContext = dataContext;
            KeyDown += new System.Windows.Input.KeyEventHandler(SettingsWindow_KeyDown);

            // The digital value settings view gets no explicit data context and inherits the
            // window's, and the view model is refreshed before it is shown.
            if (dataContext is DigitalValueViewModel)
            {
                view = new DigitalValueViewSettings();
                settingsContent.Content = view;
                ((dataContext as DigitalValueViewModel)).Update();
                Title = Strings.SettingsTitle + " " + Strings.MenuItemDigitalValue;
            }
            else if (dataContext is GraphPlotViewModel)
            {
                view = new GraphViewSettings();
                view.DataContext = new GraphSettingsViewModel((dataContext as GraphPlotViewModel).GraphConfiguration);
                settingsContent.Content = view;
                Title = Strings.SettingsTitle + " " + Strings.GraphPlotTitle;
            }
            else if (dataContext is VideoViewModel)
            {
                Title = Strings.SettingsTitle + " " + Strings.VideoViewTitle;
                VideoViewModel VM = (dataContext as VideoViewModel);
                // With no device yet, the picker comes first. On finish, the chosen connection is
                // stored, this window is marked accepted and hidden, and a fresh SettingsWindow
                // for the same view model opens under the same owner. A choice that is not an
                // EthernetConfiguration leaves SelectedDevice null, so the new window shows the
                // picker again.
                if (VM.SelectedDevice == null)
                {
                    ConnectionSelectionView view = new ConnectionSelectionView();
                    ConnectionSelectionViewModel selectionviewmodel = new ConnectionSelectionViewModel(DataModel.S.ConnectionConfigurations) { DeviceFilter = new ViewModels.viewdatafilters.OnlyVideoDevices() };
                    view.DataContext = selectionviewmodel;
                    settingsContent.Content = view;
                    ResizeMode = System.Windows.ResizeMode.CanResize;
                    HandleClosing = new Action(() =>
                    {
                        VM.SelectedDevice = selectionviewmodel.DeviceSelection as EthernetConfiguration;
                        DialogResult = true;
                        SettingsWindow window = new SettingsWindow();
                        if (window.init(VM, false))
                        {
                            Visibility = System.Windows.Visibility.Hidden;
                            MouseTools.DefaultPopPositionOffset(window);
                            window.Owner = Owner;
                            window.ShowDialog();
                        }
                    });
                }
                else if (openSub)
                {
                    ConnectionSelectionView view = new ConnectionSelectionView();
                    ConnectionSelectionViewModel selectionviewmodel = new ConnectionSelectionViewModel(DataModel.S.ConnectionConfigurations) { DeviceFilter = new ViewModels.viewdatafilters.OnlyVideoDevices() };
                    view.DataContext = selectionviewmodel;
                    settingsContent.Content = view;
                    ResizeMode = System.Windows.ResizeMode.CanResize;
                    // Here only the selection is stored, and contentFinishedEventHandler then
                    // closes this window with a true result.
                    HandleClosing = new Action(() =>
                    {
                        VM.SelectedDevice = selectionviewmodel.DeviceSelection as EthernetConfiguration;
                    });
                }
                else
                {
                    VideoViewSettingsNew view = new VideoViewSettingsNew();
                    settingsContent.Content = view;

                }

            }
            else if (dataContext is ConnectionSelectionViewModel)
            {
                ConnectionSelectionView view = new ConnectionSelectionView();
                view.DataContext = dataContext;
                settingsContent.Content = view;
            }
            else if (this.DataContext is Raylib.Multidrop.model.RecorderConfiguration)
            {
                DataRecorderSettingsView view = new DataRecorderSettingsView(dataContext as RecorderConfiguration);
                view.DataContext = dataContext;
                settingsContent.Content = view;
                Title = Strings.SettingsTitle + " " + Strings.DataRecorderTitle;
            }
            else if (this.DataContext is Raylib.Multidrop.ViewModels.AlarmSettingsViewModel)
            {
                AlarmSettings view = new AlarmSettings();
                view.DataContext = this.DataContext;
                settingsContent.Content = view;
                Title = Strings.OpenAlarmSettings;
            }
            else if (this.DataContext is FiberChange)
            {
                FiberOpticCodeEntry view = new FiberOpticCodeEntry();
                view.DataContext = this.DataContext;
                settingsContent.Content = view;
                Title = Strings.EnterFiberCode;
            }
            else if (this.DataContext is Raylib.Multidrop.ViewModels.fieldcalibration.FieldCalibrationAnalog)
            {
                FieldCalibrationMainAnalog calibrationView = new FieldCalibrationMainAnalog();
                calibrationView.DataContext = this.DataContext;
                cancelButton.Visibility = Visibility.Collapsed;
                Title = Strings.MenuItemFieldCalibrationAnalogOutput;
                settingsContent.Content = calibrationView;
            }
            else if (this.DataContext is ApplicationSettingsViewModel)
            {
                settingsContent.Content = new ApplicationSettingsView();
                Title = Strings.SettingsTitle;
            }
            else
            {
                // The object itself becomes the content, which WPF renders through a data template
                // or as its ToString text.
                settingsContent.Content = dataContext;
                applyViewMinimumSize();
                return false;
            }

            applyViewMinimumSize();
            return true;
        }

        /// <summary>
        /// Copies the hosted view's minimum size to both the window and its content area; when the
        /// view field is unset, nothing changes.
        /// </summary>
        private void applyViewMinimumSize()
        {
            if (view != null)
            {
                this.MinWidth = view.MinWidth;
                this.MinHeight = view.MinHeight;
                this.settingsContent.MinWidth = view.MinWidth;
                this.settingsContent.MinHeight = view.MinHeight;
            }

        }

        /// <summary>
        /// Escape closes the window unless a child control has already handled the key.
        /// </summary>
        private void SettingsWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!e.Handled && e.Key == Key.Escape)
            {
                e.Handled = true;
                this.Close();
            }
        }

        /// <summary>
        /// Places the window 40 units from the top and centers it on the primary screen: a screen
        /// 1920 wide and a window 600 wide give Left 660.
        /// </summary>
        private void settingsContent_Loaded(object sender, RoutedEventArgs e)
        {
             this.Top = 40;
             this.Left = (int)(SystemParameters.PrimaryScreenWidth / 2 - this.ActualWidth / 2);
        }

        /// <summary>
        /// Runs the pending follow-up, then sets DialogResult to true unless it already is, which
        /// closes a window shown with ShowDialog. Finally it detaches itself from the content area,
        /// so it runs once.
        /// </summary>
        private void contentFinishedEventHandler(object sender, RoutedEventArgs e)
        {
            if (HandleClosing != null)
                HandleClosing();
            e.Handled = true;
            if (!DialogResult.GetValueOrDefault() || !DialogResult.HasValue)
                DialogResult = true;
            ConnectionSelectionView.RemoveContentFinishedHandler(settingsContent, this.contentFinishedEventHandler);
        }

        /// <summary>
        /// After graph, digital value, video or alarm settings close, polling is restarted if it was
        /// running.
        /// </summary>
        private void restartPollingIfRunning()
        {
            if (_viewModel is GraphPlotViewModel ||
                _viewModel is DigitalValueViewModel ||
                _viewModel is VideoViewModel ||
                _viewModel is AlarmSettingsViewModel)
            {
                if (Workspace.S.IsPolling)
                {
                    if (Workspace.S.RestartPolling.CanExecute(null))
                    {
                        Workspace.S.RestartPolling.Execute(null);
                    }
                }
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing fires for the cancel button, for Escape and when a dialog result is set, so the
        /// polling restart happens on every exit path.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            restartPollingIfRunning();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Caps the window at the owner's height minus 200 and at the owner's width, then resizes
        /// the view to fit between those caps and the minimums. With an owner 900 high, a view 800
        /// high is cut to 700. Any failure while setting sizes is ignored.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                if (Owner != null)
                {
                    MaxHeight = Owner.ActualHeight - 200;
                    MaxWidth = Owner.ActualWidth;
                    if (view != null)
                    {
                        if (view.ActualHeight > MaxHeight)
                            view.Height = MaxHeight;
                        if (view.ActualWidth > MaxWidth)
                            view.Width = MaxWidth;

                        if (view.ActualWidth < MinWidth)
                            view.Width = MinWidth;

                        if (view.ActualHeight < MinHeight)
                            view.Height = MinHeight;
                    }
                }

               
            }
            catch (Exception)
            {
                //Eat error if setting fails.
            }
        }
    }
}
