// Stand-in for the APO controller's headphone EQ info (the CoHpeq coclass, CLSID
// 3D89B35B-9DB3-4EAA-9522-384F09AEC8D7): the list is the Hpeq key of the endpoint whose current op
// mode names the DTSCS file (control "HPX-DTSCS File"); layout in SRSAPOSystemClass.cs.
using System;
using System.Runtime.InteropServices;

namespace MelveVel
{
	[Guid("3D89B35B-9DB3-4EAA-9522-384F09AEC8D7")]
	public class CoHpeqClass : CoHpeq
	{
		private string path;

		public string DtscsName
		{
			set
			{
				SRSEndpointEnumerator it = new SRSAPOSystemClass().EnumerateSRSEndpoints();
				for (SRSCOMEndpointInfo ep = it.Next(); ep != null; ep = it.Next())
				{
					SRSOperatingModeClass mode = (SRSOperatingModeClass)ep.OpMode;
					if (mode != null && string.Equals(value, SRSAPOSystemClass.Read(mode.path + "\\Controls", "HPX-DTSCS File") as string, StringComparison.OrdinalIgnoreCase))
					{
						path = ep.RegistryPath + "\\Hpeq";
						return;
					}
				}
				throw new ArgumentException("No endpoint uses " + value, "value");
			}
		}

		// Throws past the end of the list.
		public HpeqType this[uint index]
		{
			get
			{
				string name = SRSAPOSystemClass.Read(path, index.ToString()) as string;
				if (name == null)
					throw new ArgumentOutOfRangeException("index");
				HpeqType hpeq;
				hpeq.index = index;
				hpeq.Name = name;
				return hpeq;
			}
		}
	}
}
