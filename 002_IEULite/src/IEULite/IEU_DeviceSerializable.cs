/*
 * Copies an IEU_Device's identity, addresses, resolution, search state and last connected date
 * into plain fields for serialization. It rebuilds a device from them, restoring the three search
 * values through setAttribute with string keys.
 */
using System;

namespace IEULite
{
	[Serializable]
	class IEU_DeviceSerializable
	{
		string	name;
		string	ipV4AddrStr;
		string	ipV4MaskStr;
		string	macAddress;
		int		horResolution;
		int		verResolution;
		int		searchState;
		string	searchStateStr;
		DateTime lastConnectedDate;

		internal IEU_DeviceSerializable(IEU_Device device)
		{
			name			= device.name;
			ipV4AddrStr		= device.ipV4AddrStr;
			ipV4MaskStr		= device.ipV4MaskStr;
			macAddress		= device.macAddress;
			horResolution	= device.horResolution;
			verResolution	= device.verResolution;
			searchState		= device.searchState;
			searchStateStr	= device.searchStateStr;
			lastConnectedDate = device.lastConnectedDate;
		}

		/// <summary>
		/// Each read constructs and returns a new IEU_Device rather than a cached instance.
		/// </summary>
		internal IEU_Device device {
			get { 
				IEU_Device newDevice = new IEU_Device(name, ipV4AddrStr, ipV4MaskStr, macAddress, horResolution, verResolution);
				newDevice.setAttribute(searchState, "SRH_STATUS");
				newDevice.setAttribute(searchStateStr, "SRH_STATUS_STR");
				newDevice.setAttribute(lastConnectedDate, "SRH_LAST_CONNECTED_DATE");
				return newDevice;
			}
		}
	}
}
