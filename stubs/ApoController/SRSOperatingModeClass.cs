// Stand-in for the APO controller's op modes (SRSAPOOpModeEnumerator, SRSOperatingMode) and their
// public controls (ISRSAPOControlEnumerator2, SRSAPOCOMControl / ISRSAPOControl2), kept under the
// endpoint's OpModes key (layout in SRSAPOSystemClass.cs).
using System;
using Microsoft.Win32;

namespace MelveVel
{
	public class SRSAPOOpModeEnumeratorClass : SRSAPOOpModeEnumerator
	{
		private readonly string path;
		private int next;

		public SRSAPOOpModeEnumeratorClass(string path)
		{
			this.path = path;
		}

		public SRSOperatingMode Next()
		{
			string mode = path + "\\" + next;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(mode))
			{
				if (key == null)
					return null;
			}
			next++;
			return new SRSOperatingModeClass(mode);
		}
	}

	public class SRSOperatingModeClass : SRSOperatingMode
	{
		internal readonly string path;

		public SRSOperatingModeClass(string path)
		{
			this.path = path;
		}

		public string Name
		{
			get { return (string)SRSAPOSystemClass.Read(path, "Name"); }
		}

		public int APOEnable
		{
			get { return Convert.ToInt32(SRSAPOSystemClass.Read(path, "APOEnable")); }
			set { SRSAPOSystemClass.Write(path, "APOEnable", value); }
		}

		// Only public controls are kept.
		public SRSAPOControlEnumerator this[SRSAPOControlType type]
		{
			get { return new SRSAPOControlEnumeratorClass(path + "\\Controls"); }
		}
	}

	public class SRSAPOControlEnumeratorClass : SRSAPOControlEnumerator, ISRSAPOControlEnumerator2
	{
		private readonly string path;

		public SRSAPOControlEnumeratorClass(string path)
		{
			this.path = path;
		}

		public SRSAPOCOMControl GetControlFromName(string name)
		{
			if (SRSAPOSystemClass.Read(path, name) == null)
				throw new ArgumentException("No control " + name, "name");
			return new SRSAPOCOMControlClass(path, name);
		}
	}

	public class SRSAPOCOMControlClass : SRSAPOCOMControl, ISRSAPOControl2
	{
		private readonly string path;
		private readonly string name;

		public SRSAPOCOMControlClass(string path, string name)
		{
			this.path = path;
			this.name = name;
		}

		public int Value
		{
			get { return Convert.ToInt32(SRSAPOSystemClass.Read(path, name)); }
			set { SRSAPOSystemClass.Write(path, name, value); }
		}

		public string StrValue
		{
			get { return Convert.ToString(SRSAPOSystemClass.Read(path, name)); }
		}
	}
}
