/*
 * Next gives one operating mode per call and null after the last; the OpMode getter of
 * SRSCOMEndpointInfoClass walks it that way.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("22DC8298-1BBC-4F44-91A6-A8B19B9B6817")]
	public interface SRSAPOOpModeEnumerator
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		SRSOperatingMode Next();
	}
}
