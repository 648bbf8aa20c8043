/*
 * Keeps only connections whose cached established device has a box ID containing EF, then one
 * digit, then R, such as EF2R.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels.viewdatafilters
    {
    using System.Text.RegularExpressions;

    class OnlyFiberRatioDevices : IViewDataFilter
        {
        /// <summary>
        /// Match is not anchored, so the pattern may sit anywhere in the box ID.
        /// </summary>
        private Regex compareForFiber = new Regex(@"EF\d{1}R");



        public bool Filter(object item)
            {
            if (item is IConnectionConfiguration)
                {
                var connection = item as IConnectionConfiguration;
                EstablishedDevice edevice = Workspace.S.GetEstablishedDeviceFromCache(connection.Name);
                // A connection with no cached device gives null and is rejected without being
                // matched.
                if(edevice != null && compareForFiber.Match(edevice.BoxID).Success)
                    {
                    return true;
                    }
                return false;
                }
   
            return false;
            }
        }
    }
