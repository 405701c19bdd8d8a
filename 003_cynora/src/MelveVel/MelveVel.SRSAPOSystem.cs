/*
 * InitializeSystem takes a config string and EnumerateSRSEndpoints returns a new enumerator of
 * endpoints; new SRSAPOSystem() constructs SRSAPOSystemClass through the CoClass attribute, whose
 * InitializeSystem has an empty body.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("08774C80-BEC0-4751-8EBF-40905CB400DB")]
	[CoClass(typeof(SRSAPOSystemClass))]
	public interface SRSAPOSystem
	{
		void InitializeSystem([In] [MarshalAs(UnmanagedType.BStr)] string config);

		[return: MarshalAs(UnmanagedType.Interface)]
		SRSEndpointEnumerator EnumerateSRSEndpoints();
	}
}
