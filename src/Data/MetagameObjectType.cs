namespace Data
{
	/// <summary>
	/// TYPE OF METAGAME OBJECT
	/// </summary>
	public enum MetagameObjectType
	{
		/// <summary>
		/// Values follow declaration order from 0.
		/// </summary>
		BlockAvailablePos,
		BlockAvailablePosOneStep,
		
		BlockAvailableBreaksPattern,
		
		BlockAvailableQuestProgress,
		BlockPhantom,
		BlockLastPhantom
	}	
}
