/*
 * Reads a control's value as a BSTR string; SRSAPOCOMControlClass implements it next to the
 * integer Value of SRSAPOCOMControl.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("D83CD693-4BB9-469E-B8AA-9F3BA67E8E5E")]
	public interface ISRSAPOControl2
	{
		string StrValue
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
