/*
 * Adds nothing to ISRSEndpointEnumerator and has the same interface id; EnumerateSRSEndpoints
 * returns this type.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("3D8119C0-A3BA-4629-AB6B-5169D62E36A7")]
	public interface SRSEndpointEnumerator : ISRSEndpointEnumerator
	{
	}
}
