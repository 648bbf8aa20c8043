/*
 * Fills a parameter view model with fixed sample data: a target temperature name, HeadID -1,
 * "234.5" as both current and new value, saving disabled and three presets without content. It
 * uses no command declaration or writer.
 */
using Raylib.Multidrop.model;
using Raylib.Multidrop.Properties;

namespace Raylib.Multidrop.ViewModels
{
    internal class ConfigurableParameterDemoViewModel : ConfigurableParameterViewModel
    {
        public ConfigurableParameterDemoViewModel()
        {
            Name = new LocItem<object>(CommandName.Targettemperature.ToString(), CommandName.Targettemperature);
            HeadID = -1;
            NewValue = Value = "234.5";
            CanSave = false;
            Presets = new LocItem<object>[] { new LocItem<object>("Entry 1", null), new LocItem<object>("Entry 2", null), new LocItem<object>("Entry 3", null) };
        }
    }
}
