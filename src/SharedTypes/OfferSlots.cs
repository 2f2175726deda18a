/*
 * Names the places where an offer can appear. Boss_Fight_Predicted is 0, and the rest count up by
 * position.
 */
namespace SharedTypes
{
    public enum OfferSlots
    {
        Boss_Fight_Predicted = 0,
        Boss_Fight_Lose,
        Boss_Fight_Win,
        Fusion_Prediction,
        Insufficient_Ether,
        Featuring_Offer,
        Daily_Reward_Offer,
        Insufficient_Crystals,
        Insufficient_Ether_Winds,
        
        Joker_offer,
        Per_Mission_Session_Offer,
        
        Mission_Lose,
        Streak_Lose,
        Mission_Win,
        
        Arena_Win,
        Arena_Lose,

        Mission_Enter,
        
        /// <summary>
        /// Blank lines do not affect numbering: Enter_game is 17 and Tutorial_Completed is 18,
        /// giving 19 slots.
        /// </summary>
        Enter_game,
        Tutorial_Completed,
    }
}
