/*
 * Settings window preset as a connection picker over every stored connection configuration,
 * optionally narrowed by a filter and placed by MouseTools' default pop offset. After the picker
 * finishes, DeviceSelection forwards the view model's chosen connection.
 */
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.ViewModels.viewdatafilters;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;

namespace Raylib.Multidrop.Views.popups
{
    class ConnectionSelection : SettingsWindow
    {
        public ConnectionSelection()
        {
            init(new ConnectionSelectionViewModel(DataModel.S.ConnectionConfigurations));
            MouseTools.DefaultPopPositionOffset(this);
        }

        public ConnectionSelection(IViewDataFilter filter)
        {
            init(new ConnectionSelectionViewModel(DataModel.S.ConnectionConfigurations) {DeviceFilter=filter});
            MouseTools.DefaultPopPositionOffset(this);
        }

        public IConnectionConfiguration DeviceSelection { get { return (DataContext as ConnectionSelectionViewModel).DeviceSelection; } }
    }
}
