// Stand-in for the APO controller's COM server (the driver's SRSAPOSystem coclass, CLSID
// FCDE348C-3789-43E4-B80D-BED94FBB02B8) and its endpoint enumerator: Mono has no COM and there is
// no driver here. The device is the registry: it serves the APO endpoints found under
// HKLM\SOFTWARE\RALMEDEX\APO\Endpoints, one key per endpoint:
//   SOFTWARE\RALMEDEX\APO\Endpoints\{0.0.0.00000000}.{guid}   this path is the endpoint's RegistryPath
//     OpMode            STRING  Name of the current op mode
//     EndpointConfig    DWORD   what SetConfig last set
//     HeadsetConnected  DWORD   non-zero = connected (0 when absent)
//     IntelDSPModule, IntelDSPModuleGuid  STRING  Intel DSP module info; no Intel DSP interface when
//                                         IntelDSPModule is absent
//     ConfigProperties\ one STRING value per config property
//     OpModes\<n>\      n = 0, 1, 2 ... in enumeration order: Name (STRING), APOEnable (DWORD);
//                       Controls\ one DWORD value per public control, one STRING per string control
//     Hpeq\             the headphone EQ list: "0", "1", ... (STRING headphone name, the value name is its index)
// Every read opens the key at that moment and every change is written back at once, so another
// process or a test may look at or change the device state between two calls.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MelveVel
{
	[Guid("FCDE348C-3789-43E4-B80D-BED94FBB02B8")]
	public class SRSAPOSystemClass : SRSAPOSystem
	{
		internal const string Root = "SOFTWARE\\RALMEDEX\\APO\\Endpoints";

		// Nothing to load: the endpoints are read from the registry when they are enumerated.
		public void InitializeSystem(string config)
		{
		}

		public SRSEndpointEnumerator EnumerateSRSEndpoints()
		{
			string[] names = new string[0];
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Root))
			{
				if (key != null)
					names = key.GetSubKeyNames();
			}
			Array.Sort(names, StringComparer.OrdinalIgnoreCase);
			return new SRSEndpointEnumeratorClass(names);
		}

		internal static object Read(string path, string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
			{
				return key == null ? null : key.GetValue(name);
			}
		}

		internal static void Write(string path, string name, object value)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
			{
				key.SetValue(name, value);
			}
		}
	}

	public class SRSEndpointEnumeratorClass : SRSEndpointEnumerator
	{
		private readonly string[] names;
		private int next;

		public SRSEndpointEnumeratorClass(string[] names)
		{
			this.names = names;
		}

		public SRSCOMEndpointInfo Next()
		{
			if (next >= names.Length)
				return null;
			return new SRSCOMEndpointInfoClass(SRSAPOSystemClass.Root + "\\" + names[next++]);
		}
	}
}
