/*
 * Declares no members; lookups by name go through ISRSAPOControlEnumerator2, which
 * SRSAPOControlEnumeratorClass also implements.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("C2F97420-EC63-4D44-A5D4-47CC2EE35CB9")]
	public interface SRSAPOControlEnumerator
	{
	}
}
