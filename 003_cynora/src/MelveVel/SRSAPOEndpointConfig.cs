/*
 * Endpoint configurations passed to SetConfig; Count equals the number of values before it.
 */
using System.Runtime;
using System.Runtime.InteropServices;


namespace MelveVel
{
	public enum SRSAPOEndpointConfig
	{
		kSRSAPO_EPCfg_None = 0,
		kSRSAPO_EPCfg_DSP = 1,
		kSRSAPO_EPCfg_Count = 2
	}
}
