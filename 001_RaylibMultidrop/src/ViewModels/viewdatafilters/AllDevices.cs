/*
 * Device filter that lets every item through by always returning true.
 */
namespace Raylib.Multidrop.ViewModels.viewdatafilters
    {
    class AllDevices : IViewDataFilter
        {
        public bool Filter(object item)
            {
            return true;
            }
        }
    }
