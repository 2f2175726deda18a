namespace Veltelix.BattleLogic
{
    /// <summary>
    /// Condition owner for action.
    /// </summary>
    public enum ActionConditionType1
    {
        /// <summary>
        /// Always
        /// </summary>
        Always = 0,

        /// <summary>
        /// If condition had Unit of owner abillity.
        /// </summary>
        IfCaster = 10,

        /// <summary>
        /// If condition had Unit of Action target.
        /// </summary>
        IfTarget = 11,

        /// <summary>
        /// If condition had Unit of Ally of Owner ablitiy.
        /// </summary>
        IfAlly = 20,

        /// <summary>
        /// If condition had Unit of ENemy of Owner ablitiy.
        /// </summary>
        IfEnemy = 21
    }
}
