/*
 * Indexed by a property name passed as a BSTR, it returns that config property;
 * SRSAPOConfigEnumeratorClass throws ArgumentException for a name that has no value.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("69978639-7E07-4EB0-879E-D18953468D66")]
	public interface SRSAPOConfigEnumerator
	{
		SRSAPOConfigProperty this[[In] [MarshalAs(UnmanagedType.BStr)] string name]
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
