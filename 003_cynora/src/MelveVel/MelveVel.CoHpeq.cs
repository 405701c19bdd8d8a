/*
 * Adds nothing to IHpeqInfo and shares its interface id; new CoHpeq() constructs a CoHpeqClass
 * through the CoClass attribute.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("9E38BA99-BCEB-4D63-A714-0CF33F05DF9F")]
	[CoClass(typeof(CoHpeqClass))]
	public interface CoHpeq : IHpeqInfo
	{
	}
}
