/*
 * One control as a readable and writable integer; SRSAPOCOMControlClass converts the stored value
 * with Convert.ToInt32.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("F64382F0-7562-421C-9D48-68E212DC4A62")]
	public interface SRSAPOCOMControl
	{
		int Value
		{
			get;
			set;
		}
	}
}
