/*
 * One entry returned by the IHpeqInfo indexer, laid out in field order, with Name marshaled as a
 * BSTR.
 */
using System.Runtime.InteropServices;

namespace MelveVel
{
	[StructLayout(LayoutKind.Sequential)]
	public struct HpeqType
	{
		public uint index;

		[MarshalAs(UnmanagedType.BStr)]
		public string Name;
	}
}
