/*
 * Declares no members; it restates both earlier endpoint interfaces as its bases under a new
 * interface id.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("905C89AA-2B14-4A8D-B14E-34E990CA817D")]
	public interface ISRSEndpointInfo3 : ISRSEndpointInfo2, ISRSEndpointInfo
	{
	}
}
