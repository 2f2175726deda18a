namespace WorldGridSharedTypes
{
	public enum EncounterType
	{
		PVP_PORTAL,
	}
}
