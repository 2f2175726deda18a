/*
 * Tracks one player's progress on a quest. It stores the Id, goals, state, new flag, pattern size
 * and next quest id, and looks up names, icons, rewards and texts from QuestData by Id on every
 * read. Callers feed events through updateGoals, which advances matching goals, and then call
 * checkCompletion. checkCompletion moves the quest to COMPLETE through setState once every goal
 * and any enabled pattern goal are met. setState also notifies MetagameGui and
 * EtherWorldQuestManager, while setStateNoInteraction only stores the value.
 */
using System.Collections.Generic;

namespace Ether
{
    public class QuestInstance
    {
        static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(QuestInstance));

        /// <summary>
        /// A goal condition holding this value accepts any supplied value in updateGoals, acting as
        /// a wildcard slot.
        /// </summary>
        private const int GOAL_CONDITION_NONE = -1;

        private int m_id = -1;
        private List<QuestGoal> m_goals = new List<QuestGoal>();
        private QuestState m_state = QuestState.INACTIVE;
        private bool m_isNew = true;
        private int m_patternCurrSize = 0;
        private int m_nextQuestId = -1;

        /// <summary>
        /// Setting PatternCurrSize through the property makes m_patternCurrSize hold the encoded
        /// form of zero rather than the raw field default.
        /// </summary>
        public QuestInstance()
        {
            State = QuestState.INACTIVE;
            PatternCurrSize = 0;
        }

        [Spark.Member(1)]
        public int Id { get { return m_id; } set { m_id = value; } }

        [Spark.Member(2)]
        public List<QuestGoal> Goals { get { return m_goals; } set { m_goals = value; } }

        [Spark.Member(3)]
        public QuestState State { get { return m_state; } set { m_state = value; } }

        [Spark.Member(4)]
        public bool New { get { return m_isNew; } set { m_isNew = value; } }

        /// <summary>
        /// The field holds only what Integrity.encode produced and is read back through
        /// Integrity.decode, so code that touches m_patternCurrSize directly, as getCopy does,
        /// moves the encoded value.
        /// </summary>
        [Spark.Member(5)]
        public int PatternCurrSize
        {
            get
            {
                return Integrity.decode(m_patternCurrSize);
            }
            set
            {
                m_patternCurrSize = Integrity.encode(value);
            }
        }

        [Spark.Member(6)]
        public int NextQuestId { get { return m_nextQuestId; } set { m_nextQuestId = value; } }

        /// <summary>
        /// Each of these reads dereferences the result of _getQuest directly, so Id must name an
        /// existing quest before they are used; a null result throws NullReferenceException.
        /// </summary>
        public string Icon { get { return _getQuest().Icon; } }
        public string CharIcon { get { return _getQuest().CharIcon; } }
        public List<QuestReward> Rewards { get { return _getQuest().Rewards; } }
        public string Name { get { return _getQuest().Name; } }
        public string CharName { get { return _getQuest().CharName; } }
        public string Description { get { return _getQuest().Description; } }
        public string CompletionDesc { get { return _getQuest().CompletionDesc; } }
        public string Hint { get { return _getQuest().Hint; } }

        public QuestData Data { get { return _getQuest(); } }

        /// <summary>
        /// Returns null after logging, both when Id is still the unset value -1 and when QuestData
        /// has no entry for Id.
        /// </summary>
        QuestData _getQuest()
        {
            if (Id == -1)
            {
                _log.Error("Trying to get a description for an invalid quest id!");
                return null;
            }

            var questData = QuestData.Get(Id);
            if (questData == null)
            {
                _log.Error("Can't get quest description, id={0}", Id);
                return null;
            }

            return questData;
        }

        public void setState(QuestState state)
        {
            State = state;

            MetagameGui.OnQuestChangeState(this, State);

            EtherWorldQuestManager.OnQuestChangeState(Id, State);
        }

        public void setStateNoInteraction(QuestState state)
        {
            State = state;
        }

        /// <summary>
        /// An empty goal list passes the loop and leaves completion to the pattern goal alone.
        /// Example: with every goal complete, the pattern enabled with size 5 and PatternCurrSize
        /// 3, the result is false and the state is untouched.
        /// </summary>
        public bool checkCompletion()
        {
            List<QuestGoal> goals = Goals;
            for (int i = 0; i < goals.Count; i++)
            {
                if (!goals[i].Complete())
                {
                    return false;
                }
            }

            if (this.Data.PatternGoal.enable)
            {
                if (PatternCurrSize < this.Data.PatternGoal.size)
                {
                    return false;
                }
            }

            // Completion is expected only once; calling this after COMPLETE or REWARD trips these
            // assertions before the state is set again.
            EtherDbg.Assert("devB", State != QuestState.REWARD);
            EtherDbg.Assert("devB", State != QuestState.COMPLETE);

            setState(QuestState.COMPLETE);

            return true;
        }

        /// <summary>
        /// Every goal of the given type whose conditions accept the inputs gains value, so one call
        /// can advance several goals; the result is true if any goal advanced. An eqConditions
        /// entry must equal the supplied value at the same index, an eqGtConditions entry must be
        /// at most it, and -1 accepts anything. Example: eqConditions [-1, 7] with eqConds [3, 7]
        /// match, but eqGtConditions [5] with eqGtConds [4] fails because 5 &gt; 4.
        /// </summary>
        public bool updateGoals(QuestGoalType type, List<int> eqConds, List<int> eqGtConds, int value)
        {
            bool updated = false;
            for (int i = 0; i < Goals.Count; ++i)
            {
                if (Goals[i].goalType != type)
                {
                    continue;
                }

                int j = 0;
                EtherDbg.Assert("devA", eqConds != null && eqConds.Count == Goals[i].eqConditions.Count);
                for (j = 0; j < eqConds.Count; ++j)
                {
                    if (Goals[i].eqConditions[j] != GOAL_CONDITION_NONE &&
                        Goals[i].eqConditions[j] != eqConds[j])
                    {
                        break;
                    }
                }
                // j reaches Count only when no position broke the loop, so a smaller j means a
                // mismatch.
                if (j != eqConds.Count)
                {
                    continue;
                }

                EtherDbg.Assert("devA", eqConds != null && eqGtConds.Count == Goals[i].eqGtConditions.Count);
                for (j = 0; j < eqGtConds.Count; ++j)
                {
                    if (Goals[i].eqGtConditions[j] != GOAL_CONDITION_NONE &&
                        Goals[i].eqGtConditions[j] > eqGtConds[j])
                    {
                        break;
                    }
                }
                if (j != eqGtConds.Count)
                {
                    continue;
                }

                Goals[i].curValue += value;
                updated = true;
            }

            return updated;
        }

        public bool ShowProgressBar
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Each goal counts at most its goalValue, so overshooting one goal cannot fill another's
        /// share. Example: goals at 15 of 10 and 5 of 10 give (10 + 5) / 20 = 0.75.
        /// </summary>
        public float CurrProgress01
        {
            get
            {

                int total = 0;
                int current = 0;

                foreach (var goal in Goals)
                {
                    total += goal.goalValue;
                    current += UnityEngine.Mathf.Min(goal.curValue, goal.goalValue);
                }

                return (float)current / (float)total;
            }
        }

        /// <summary>
        /// Each goal goes through Clone into a new list, so the copy never shares this instance's
        /// list object; m_patternCurrSize is copied raw, keeping its encoded form.
        /// </summary>
        public QuestInstance getCopy()
        {
            QuestInstance res = new QuestInstance();
            res.Id = Id;
            res.State = State;
            res.Goals = new List<QuestGoal>();
            res.m_isNew = m_isNew;
            res.m_patternCurrSize = m_patternCurrSize;

            foreach (var g in Goals)
            {
                res.Goals.Add(g.Clone());
            }

            return res;
        }
    }
}
