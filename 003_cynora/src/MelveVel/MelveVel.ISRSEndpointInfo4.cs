/*
 * Declares a COM interface, bound by its GUID, that lists RegistryPath and an integer
 * HeadsetConnected while inheriting the three earlier endpoint interfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("49716D7B-0ED9-442B-8F8A-BF3826BD9B15")]
	public interface ISRSEndpointInfo4 : ISRSEndpointInfo3, ISRSEndpointInfo2, ISRSEndpointInfo
	{
		string RegistryPath
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		int HeadsetConnected
		{
			get;
		}
	}
}
