/*
 * Enumerates encounter kinds; PVP_PORTAL is the only value, numbered 0.
 */
namespace WorldGridLogic
{
	public enum EncounterType
	{
		PVP_PORTAL,
	}
}
