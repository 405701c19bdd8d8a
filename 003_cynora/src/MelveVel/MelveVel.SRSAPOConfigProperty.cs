/*
 * Exposes one config property's value, read-only, as a BSTR string; it comes from
 * SRSAPOConfigEnumerator's name indexer.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("74D91BB8-F154-424B-81F9-3A8105955E41")]
	public interface SRSAPOConfigProperty
	{
		string Value
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
