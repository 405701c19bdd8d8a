/*
 * Adds GetIntelInterface to the earlier endpoint interfaces, all listed as bases; it returns the
 * empty base interface, and SRSCOMEndpointInfoClass returns null when the endpoint has no module
 * value.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("7AFC3270-7F87-455D-9139-4BC1C4001F6B")]
	public interface ISRSEndpointInfo5 : ISRSEndpointInfo4, ISRSEndpointInfo3, ISRSEndpointInfo2, ISRSEndpointInfo
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		IDTSAPOIntelDSP GetIntelInterface();
	}
}
