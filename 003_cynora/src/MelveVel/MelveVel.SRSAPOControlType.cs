/*
 * Control kinds for SRSOperatingMode's indexer; only the public kind, zero, is defined.
 */
namespace MelveVel
{
	public enum SRSAPOControlType
	{
		kSRSAPO_Cont_Public = 0
	}
}
