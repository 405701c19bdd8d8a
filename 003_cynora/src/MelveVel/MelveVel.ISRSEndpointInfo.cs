/*
 * Declares a COM interface, bound by its GUID, that exposes an endpoint's RegistryPath as a BSTR,
 * enumerators for operating modes and configs, a settable OpMode, and SetConfig.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MelveVel
{
	/// <summary>
	/// InterfaceIsIUnknown maps members to vtable slots in declaration order, so reordering members
	/// would call the wrong native methods.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("6E109C9F-E5D2-4F6C-BEC4-D4033C6DC442")]
	public interface ISRSEndpointInfo
	{
		string RegistryPath
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[return: MarshalAs(UnmanagedType.Interface)]
		SRSAPOOpModeEnumerator GetOpModeEnumerator();

		SRSOperatingMode OpMode
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			get;

			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		void SetConfig([In] SRSAPOEndpointConfig config);

		SRSAPOConfigEnumerator config_enum
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
