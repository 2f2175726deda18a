/*
 * Describes one quest goal: a goal type whose progress in curValue is compared against a target
 * value, plus two lists of integer conditions. Complete reports whether progress meets the target.
 * Clone makes an unstarted copy, and IsGoalTheSame compares two goals by definition while ignoring
 * progress. The Spark tags fix each field's place in the serialized message regardless of
 * declaration order.
 */
using System.Collections.Generic;
using Ether;
using UnityEngine;
using System;

[Serializable]
public class QuestGoal
{
    //message for serialization
    [Spark.Member(1)]
    [SerializeField]
    public QuestGoalType goalType;

    [Spark.Member(3)]
    [SerializeField]
    public Int32 goalValue;

    [Spark.Member(4)]
    [SerializeField]
    public Int32 curValue;

    [Spark.Member(2)]
    [SerializeField]
    public QuestGoalOperator goalOperator = QuestGoalOperator.GT_EQ;

    [Spark.Member(5)]
    [SerializeField]
    public List<Int32> eqConditions;

    [Spark.Member(6)]
    [SerializeField]
    public List<Int32> eqGtConditions;

    /// <summary>
    /// Leaves both condition lists null. Clone and IsGoalTheSame on such a goal throw, because new
    /// List&lt;Int32&gt;(null) and .Count need non-null lists.
    /// </summary>
    public QuestGoal()
    {
        goalOperator = QuestGoalOperator.GT_EQ;
    }

    public QuestGoal(QuestGoalType type, QuestGoalOperator op, Int32 value, List<Int32> condition1, List<Int32> condition2)
    {
        goalType = type;
        goalOperator = op;
        goalValue = value;
        eqConditions = new List<Int32>(condition1);
        eqGtConditions = new List<Int32>(condition2);
        curValue = 0;
    }

    /// <summary>
    /// Copies the definition into new lists but leaves curValue at 0, so the clone starts with no
    /// progress.
    /// </summary>
    public QuestGoal Clone()
    {
        var clone = new QuestGoal(goalType, goalOperator, goalValue, eqConditions, eqGtConditions);
        return clone;
    }


    public Boolean Complete()
    {
        Boolean complete = false;
        // Overwrites the stored operator with GT_EQ before the switch, so the result is always
        // curValue >= goalValue. For example, goalValue 5 gives false for curValue 4 and true for
        // curValue 5. The overwrite also changes what IsGoalTheSame later compares.
        goalOperator = QuestGoalOperator.GT_EQ;

        switch (goalOperator)
        {            
            case QuestGoalOperator.GT_EQ:
                complete = (curValue >= goalValue);
                break;
                
            default:

                Debug.LogError("Unknown operator.");
                break;
        }

        return complete;
    }

    /// <summary>
    /// Compares type, operator, target and both condition lists element by element in order,
    /// ignoring curValue. Lists holding the same values in a different order count as different.
    /// other must be non-null and have non-null lists.
    /// </summary>
    public bool IsGoalTheSame(QuestGoal other)
    {
        if (other.goalType != this.goalType)          
            return false;

        if (other.goalOperator != this.goalOperator)
            return false;

        if (other.goalValue != this.goalValue)
            return false;

        if (other.eqConditions.Count != this.eqConditions.Count)
            return false;

        for (var i = 0; i < this.eqConditions.Count; ++i)
        {
            if (this.eqConditions[i] != other.eqConditions[i])
                return false;
        }

        if (other.eqGtConditions.Count != this.eqGtConditions.Count)
            return false;

        for (var i = 0; i < this.eqGtConditions.Count; ++i)
        {
            if (this.eqGtConditions[i] != other.eqGtConditions[i])
                return false;
        }

        return true;
    }
}
