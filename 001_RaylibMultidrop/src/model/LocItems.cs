/*
 * Static arrays that pair key strings with ProtocolType values. One array covers the link type,
 * serial or Ethernet, and the other covers the IP transport, TCP or UDP.
 */
using System.Windows;

namespace Raylib.Multidrop.model
{
	internal static class LocItems
	{
		internal static ViewModels.LocItem<ProtocolType>[] CommunicationProtocols = new ViewModels.LocItem<ProtocolType>[]
		{
			new ViewModels.LocItem<ProtocolType>("ProtocolTypeSerial", ProtocolType.Serial),
			new ViewModels.LocItem<ProtocolType>("ProtocolTypeEthernet", ProtocolType.Ethernet),
		};

		internal static ViewModels.LocItem<ProtocolType>[] IPProtocols = new ViewModels.LocItem<ProtocolType>[]
		{
			new ViewModels.LocItem<ProtocolType>("ProtocolTypeEthernetTCP", ProtocolType.EthernetTCP),
			new ViewModels.LocItem<ProtocolType>("ProtocolTypeEthernetUDP",ProtocolType.EthernetUDP)
		};
	}
}
