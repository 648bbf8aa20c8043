/*
 * Accepts every item passed to Filter, so its view shows the whole collection unfiltered, while
 * CommandFilter still tracks the shown device.
 */
namespace Raylib.Multidrop.ViewModels.viewdatafilters
    {
    class AllCommandsFilter : CommandFilter, IViewDataFilter
        {
        public AllCommandsFilter(DeviceConnectedViewModel viewmodel)
            : base(viewmodel)
            {

            }


        public override bool Filter(object item)
            {
            return true; 
            }
        }
    }
