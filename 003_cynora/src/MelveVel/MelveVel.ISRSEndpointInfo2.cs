/*
 * Declares no members beyond ISRSEndpointInfo; only its interface id differs.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("F634C25D-9158-42EA-AFEA-053184FFFC60")]
	public interface ISRSEndpointInfo2 : ISRSEndpointInfo
	{
	}
}
