/*
 * Pairs a write-only BSTR name with a read-only indexer that gives one HpeqType per unsigned
 * index; CoHpeqClass reads the indexer from the endpoint picked by the name set last.
 */
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("9E38BA99-BCEB-4D63-A714-0CF33F05DF9F")]
	public interface IHpeqInfo
	{
		string DtscsName
		{
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		HpeqType this[[In] uint index]
		{
			get;
		}
	}
}
