/*
 * The endpoint type that the enumerator's Next returns; it adds no members to ISRSEndpointInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("6E109C9F-E5D2-4F6C-BEC4-D4033C6DC442")]
	public interface SRSCOMEndpointInfo : ISRSEndpointInfo
	{
	}
}
