// Stand-in for the APO controller's endpoint objects (SRSCOMEndpointInfo with ISRSEndpointInfo4/5),
// their config properties and the Intel DSP interface, kept in the endpoint's registry key (layout
// in SRSAPOSystemClass.cs).
using System;

namespace MelveVel
{
	public class SRSCOMEndpointInfoClass : SRSCOMEndpointInfo, ISRSEndpointInfo4, ISRSEndpointInfo5
	{
		private readonly string path;

		public SRSCOMEndpointInfoClass(string path)
		{
			this.path = path;
		}

		public string RegistryPath
		{
			get { return path; }
		}

		public SRSAPOOpModeEnumerator GetOpModeEnumerator()
		{
			return new SRSAPOOpModeEnumeratorClass(path + "\\OpModes");
		}

		// The op mode whose Name the OpMode value holds; null when none has it.
		public SRSOperatingMode OpMode
		{
			get
			{
				string name = SRSAPOSystemClass.Read(path, "OpMode") as string;
				SRSAPOOpModeEnumerator it = GetOpModeEnumerator();
				for (SRSOperatingMode mode = it.Next(); mode != null; mode = it.Next())
				{
					if (mode.Name == name)
						return mode;
				}
				return null;
			}
			set
			{
				SRSAPOSystemClass.Write(path, "OpMode", value.Name);
			}
		}

		public void SetConfig(SRSAPOEndpointConfig config)
		{
			SRSAPOSystemClass.Write(path, "EndpointConfig", (int)config);
		}

		public SRSAPOConfigEnumerator config_enum
		{
			get { return new SRSAPOConfigEnumeratorClass(path + "\\ConfigProperties"); }
		}

		public int HeadsetConnected
		{
			get { return Convert.ToInt32(SRSAPOSystemClass.Read(path, "HeadsetConnected")); }
		}

		public IDTSAPOIntelDSP GetIntelInterface()
		{
			if (SRSAPOSystemClass.Read(path, "IntelDSPModule") == null)
				return null;
			return new IntelDSPClass(path);
		}
	}

	public class SRSAPOConfigEnumeratorClass : SRSAPOConfigEnumerator
	{
		private readonly string path;

		public SRSAPOConfigEnumeratorClass(string path)
		{
			this.path = path;
		}

		public SRSAPOConfigProperty this[string name]
		{
			get
			{
				if (SRSAPOSystemClass.Read(path, name) == null)
					throw new ArgumentException("No config property " + name, "name");
				return new SRSAPOConfigPropertyClass(path, name);
			}
		}
	}

	public class SRSAPOConfigPropertyClass : SRSAPOConfigProperty
	{
		private readonly string path;
		private readonly string name;

		public SRSAPOConfigPropertyClass(string path, string name)
		{
			this.path = path;
			this.name = name;
		}

		public string Value
		{
			get { return (string)SRSAPOSystemClass.Read(path, name); }
		}
	}

	public class IntelDSPClass : IDTSAPOIntelDSP2
	{
		private readonly string path;

		public IntelDSPClass(string path)
		{
			this.path = path;
		}

		public void GetModuleInfo(out string moduleName, out string moduleGuid)
		{
			moduleName = (string)SRSAPOSystemClass.Read(path, "IntelDSPModule");
			moduleGuid = (string)SRSAPOSystemClass.Read(path, "IntelDSPModuleGuid");
		}
	}
}
