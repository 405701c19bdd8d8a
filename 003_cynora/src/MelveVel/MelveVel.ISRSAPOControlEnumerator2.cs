/*
 * Finds one control by its BSTR name; it is reached by casting the SRSAPOControlEnumerator an op
 * mode's indexer returns, since that interface declares nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("230B46D3-4909-401A-B442-77ABE3750B24")]
	public interface ISRSAPOControlEnumerator2
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		SRSAPOCOMControl GetControlFromName([In] [MarshalAs(UnmanagedType.BStr)] string name);
	}
}
