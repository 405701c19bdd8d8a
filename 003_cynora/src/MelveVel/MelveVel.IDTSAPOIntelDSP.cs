/*
 * Declares no methods; IDTSAPOIntelDSP2 extends it with GetModuleInfo, and ISRSEndpointInfo5
 * returns it.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("262C66F9-EC64-4231-86F8-2009D0DC8142")]
	public interface IDTSAPOIntelDSP
	{
	}
}
