/*
 * An operating mode with a read-only BSTR Name, a settable integer APOEnable and an indexer from
 * control kind to controls; SRSCOMEndpointInfoClass compares Name with the endpoint's OpMode value
 * to find the current mode.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("180F1231-281C-44D4-A1AD-485F086F6D62")]
	public interface SRSOperatingMode
	{
		string Name
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		int APOEnable
		{
			get;
			set;
		}

		SRSAPOControlEnumerator this[[In] SRSAPOControlType type]
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
