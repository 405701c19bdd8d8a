/*
 * Extends the empty base with one call that returns a module name and a module id as two BSTR out
 * strings; since GetIntelInterface is typed as the base, a caller must cast its result to this
 * interface to call it.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("09CFC2FD-1769-4F42-A047-D87C5F2548E1")]
	public interface IDTSAPOIntelDSP2 : IDTSAPOIntelDSP
	{
		void GetModuleInfo([MarshalAs(UnmanagedType.BStr)] out string moduleName, [MarshalAs(UnmanagedType.BStr)] out string moduleGuid);
	}
}
