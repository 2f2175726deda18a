namespace Data
{
	/// <summary>
	/// The stages of the first tutorial as UserStats.TutorialStage counts them: the tutorial's
	/// state machine moves the player's stage on, and 0 is its start.
	/// </summary>
	public static class TutorialData
	{
		public static class Stage
		{
			/// <summary>
			/// The first tutorial's battle is won and its reward is still to be given: the lobby
			/// keeps the mission map and the transition screen back until then.
			/// </summary>
			public const int RewardForPassingFirstTutorial = 1;
		}
	}
}
