/*
 * Plain serializable settings for a terrain pattern goal, with no behavior of its own.
 */
using UnityEngine;
using SharedTypes;
using System;

[System.Serializable]
public class QuestPatternGoal
{
    [SerializeField]
    public bool enable;
    [SerializeField]
    public TerrainType terrain;
    [SerializeField]
    public int size;
    [SerializeField]
    public int centerOffset;
}
