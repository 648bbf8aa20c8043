/*
 * Keeps only Ethernet connections whose established device declares mjpeg video. Other connection
 * kinds are rejected.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.model;

namespace Raylib.Multidrop.ViewModels.viewdatafilters
    {
    class OnlyVideoDevices : IViewDataFilter
        {
        #region IViewDataFilter Members

        public bool Filter(object item)
            {
            if(item is EthernetConfiguration)
                {
                EthernetConfiguration connection = item as EthernetConfiguration;
                var device = Workspace.S.GetEstablishedDevice(connection.Name);

                // A null device falls through to the final false instead of being dereferenced.
                if (device != null)
                    {
                    return device.BoxProtocol.DeviceDeclaration.video == video_type.mjpeg;
                    }


                }
            return false;
            }
        #endregion
        }
    }
