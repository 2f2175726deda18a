/*
 * Stores achievement progress for a user: the unlocked achievement ids and a set of counters and
 * flags. Each property is mapped to a short BSON element name taken from the string constants, and
 * also carries a Member attribute with its own number. Renaming a constant changes the key used in
 * stored BSON documents, so existing data would no longer map onto the property.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using static Spark;
using UnityEngine;


public class UserAchievmentsStorage
{
    /// <summary>
    /// BSON element names; the constants are not serialized themselves, they only supply keys to
    /// the attributes below.
    /// </summary>
    public const string UNLOCKED_ACHIEVMENTS = "unlcked_ach";
    [BsonIgnore] public const string CREATURES_COUNTER = "new_unit_cntr";
    [BsonIgnore] public const string ENCHANCE_COUNTER = "ench_cntr";
    [BsonIgnore] public const string EXCELLENT_ENCHANCE_COUNTER = "exlnt_ench_cntr";
    [BsonIgnore] public const string HONOR_POINTS_COUNTER = "honor_cntr";
    [BsonIgnore] public const string APVP_FLAG_ATTACK_COUNTER = "apvp_atk_cntr";
    [BsonIgnore] public const string APVP_FLAG_REVENGE_COUNTER = "apvp_rev_cntr";
    [BsonIgnore] public const string MAX_ARMY_EFFECT = "max_army_efct";
    [BsonIgnore] public const string FB_CONNECTED = "fb_cnctd";
    [BsonIgnore] public const string FB_REWARD_POSTPONED = "fb_pspnd";
    /// <summary>
    /// Starts as an empty list; the setter accepts any list, including null.
    /// </summary>
    List<int> m_unlockedUchievments = new List<int>();
    
    /// <summary>
    /// Member numbers 1 to 10 are each used once; this property has 2 even though it is declared
    /// first.
    /// </summary>
    [Member(2)][BsonElement(UNLOCKED_ACHIEVMENTS)] public List<int> UnlockedUchievments
    {
        get { return m_unlockedUchievments; }
        set { m_unlockedUchievments = value; }
    }
    
    [Member(1)][BsonElement(CREATURES_COUNTER)] public int NewCreaturesCounter { get; set; }
    [Member(3)][BsonElement(ENCHANCE_COUNTER)] public int EnchanceCounter { get; set; }
    [Member(4)][BsonElement(EXCELLENT_ENCHANCE_COUNTER)] public int ExcellentEnchanceCounter { get; set; }
    [Member(5)][BsonElement(HONOR_POINTS_COUNTER)] public int HonorPointsCounter { get; set; }
    [Member(6)][BsonElement(APVP_FLAG_ATTACK_COUNTER)] public int APVPAttackCounter { get; set; }   
    [Member(7)][BsonElement(APVP_FLAG_REVENGE_COUNTER)] public int APVPRevengeCounter { get; set; }  
    /// <summary>
    /// Stored as a whole number.
    /// </summary>
    [Member(8)][BsonElement(MAX_ARMY_EFFECT)] public int MaxArmyEffectiveness { get; set; }
    
    /// <summary>
    /// Facebook connection state and a postponed-reward flag, stored as booleans under the fb_
    /// keys.
    /// </summary>
    [Member(9)][BsonElement(FB_CONNECTED)] public bool FacebookConnected { get; set; }
    [Member(10)][BsonElement(FB_REWARD_POSTPONED)] public bool FacebookPostponedReward { get; set; }
}
