/*
 * Models one square block as four corner parts, each holding a terrain or NONE, and classifies a
 * finished block into a shape and a rotation. Every query works from counts of the four parts:
 * GetTerrainsCount tallies them, GetListSortedByTerrainCount orders the tallies by descending
 * count, and GetBlockType, GetPrimaryTerrain, GetAdditionalTerrains and GetRotationType build on
 * that order. GetRotationType and GetAdditionalTerrains both call GetBlockType, which logs an
 * error and reports INVALID for an incomplete block. The private fill helpers overwrite parts in
 * place to complete a block.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using SharedTypes;
using static Spark;

namespace Ether
{
    [Serializable]
    [ProtoContract]
    public class Block
    {
        /// <summary>
        /// The four parts, indexed by the BlocksCoordinates values cast to int; this array is the
        /// block's only state and the member that carries the serialization attributes.
        /// </summary>
        [ProtoMember(1)]
        [UnityEngine.SerializeField]
        [Member(1)]
        private TerrainType[] m_terrains = new TerrainType[4];

        /// <summary>
        /// Starts with every part NONE, so PartsCount is 0 and isComplete is false.
        /// </summary>
        public Block()
        {
            m_terrains[(int)BlocksCoordinates.P00] = TerrainType.NONE;
            m_terrains[(int)BlocksCoordinates.P01] = TerrainType.NONE;
            m_terrains[(int)BlocksCoordinates.P10] = TerrainType.NONE;
            m_terrains[(int)BlocksCoordinates.P11] = TerrainType.NONE;
        }

        /// <summary>
        /// Arguments follow the same corner order as the p00..p11 properties; passing NONE leaves
        /// that part empty.
        /// </summary>
        public Block(TerrainType p00, TerrainType p01, TerrainType p10, TerrainType p11)
        {
            m_terrains[(int)BlocksCoordinates.P00] = p00;
            m_terrains[(int)BlocksCoordinates.P01] = p01;
            m_terrains[(int)BlocksCoordinates.P10] = p10;
            m_terrains[(int)BlocksCoordinates.P11] = p11;
        }

        public TerrainType p00 { get { return m_terrains[(int)BlocksCoordinates.P00]; } set { m_terrains[(int)BlocksCoordinates.P00] = value; } }

        public TerrainType p01 { get { return m_terrains[(int)BlocksCoordinates.P01]; } set { m_terrains[(int)BlocksCoordinates.P01] = value; } }

        public TerrainType p10 { get { return m_terrains[(int)BlocksCoordinates.P10]; } set { m_terrains[(int)BlocksCoordinates.P10] = value; } }

        public TerrainType p11 { get { return m_terrains[(int)BlocksCoordinates.P11]; } set { m_terrains[(int)BlocksCoordinates.P11] = value; } }

        /// <summary>
        /// Number of parts that are not NONE, from 0 to 4.
        /// </summary>
        public int PartsCount { get { return GetPartsCount(TerrainType.NONE, false); } }

        public bool isComplete { get { return p00 != TerrainType.NONE && p01 != TerrainType.NONE && p10 != TerrainType.NONE && p11 != TerrainType.NONE; } }

        /// <summary>
        /// Counts parts equal to terrainType when isEqual is true, or different from it when false.
        /// Example for parts A, NONE, A, B: (A, true) gives 2 and (NONE, false) gives 3.
        /// </summary>
        public int GetPartsCount(TerrainType terrainType, bool isEqual)
        {
            int count = 0;

            foreach (TerrainType partTerrain in m_terrains)
                if (partTerrain == terrainType && isEqual == true || partTerrain != terrainType && isEqual == false)
                    ++count;

            return count;
        }

        /// <summary>
        /// Classifies a complete block by how many distinct terrains it has and the size of its
        /// largest group; an incomplete block, or a count pattern no case accepts, logs an error
        /// and returns INVALID.
        /// </summary>
        public BlockType GetBlockType()
        {
            if (PartsCount != m_terrains.Length)
            {
                UnityEngine.Debug.LogError("Assert!");
                return BlockType.INVALID;
            }

            // Keeping NONE in the tally does no harm here because the check above has ruled it
            // out; index 0 holds the largest count.
            List<KeyValuePair<TerrainType, int>> sortedTerrains = GetListSortedByTerrainCount(false);

            switch (sortedTerrains.Count)
            {
                case 4:
                    if (sortedTerrains[0].Value == 1)
                        return BlockType.ONE_PRIMARY;
                    UnityEngine.Debug.LogError("Assert!");
                    break;

                case 3:
                    // With three terrains the pair decides: on corners whose indices differ in
                    // both digits (p00/p11 or p01/p10) the block is CROSS_PRIMARY. Example: A, B,
                    // C, A for p00, p01, p10, p11 has p00 == p11, so CROSS_PRIMARY; A, A, B, C
                    // gives TRIAD_TWO_PRIMARY.
                    if (sortedTerrains[0].Value == 2)
                        return (p00 == p11 || p01 == p10) ? BlockType.CROSS_PRIMARY : BlockType.TRIAD_TWO_PRIMARY;
                    UnityEngine.Debug.LogError("Assert!");
                    break;

                case 2:
                    switch (sortedTerrains[0].Value)
                    {
                        case 3:
                            return BlockType.THREE_PRIMARY;
                        case 2:
                            // Two pairs: if p00 matches p01 or p10, each pair shares one index
                            // digit, giving TWO_PRIMARY; otherwise p00 must match p11, giving
                            // CROSS_PRIMARY.
                            return (p00 == p01 || p00 == p10) ? BlockType.TWO_PRIMARY : BlockType.CROSS_PRIMARY;
                        default:
                            UnityEngine.Debug.LogError("Assert!");
                            break;
                    }
                    break;

                case 1:
                    if (sortedTerrains[0].Value == 4)
                        return (BlockType.ALL_PRIMARY);
                    UnityEngine.Debug.LogError("Assert!");
                    break;
            }

            UnityEngine.Debug.LogError("Assert!");
            return BlockType.INVALID;
        }

        /// <summary>
        /// Derives the rotation from where the primary or odd terrain sits for the block's type;
        /// ONE_PRIMARY, ALL_PRIMARY, INVALID and any layout matching no branch return NONE.
        /// </summary>
        public RotationType GetRotationType()
        {
            RotationType rotationType = RotationType.NONE;
            BlockType blockType = GetBlockType();

            if (blockType == BlockType.ONE_PRIMARY)
            {
                rotationType = RotationType.NONE;
            }
            else if (blockType == BlockType.TWO_PRIMARY)
            {
                TerrainType primaryTerrain = GetPrimaryTerrain();

                // The two corners holding the primary terrain pick the rotation; with two equal
                // pairs the primary is whichever pair the sort put first, so the result follows
                // that pair.
                if (p01 == primaryTerrain && p11 == primaryTerrain)
                    rotationType = RotationType.NONE;
                else if (p10 == primaryTerrain && p11 == primaryTerrain)
                    rotationType = RotationType.DEGREES_90;
                else if (p10 == primaryTerrain && p00 == primaryTerrain)
                    rotationType = RotationType.DEGREES_180;
                else if (p00 == primaryTerrain && p01 == primaryTerrain)
                    rotationType = RotationType.DEGREES_270;
            }
            else if (blockType == BlockType.THREE_PRIMARY)
            {
                // The single odd part; GetAdditionalTerrains returns it as both key and value
                // here. Example: A, A, A, B puts B at p11, giving DEGREES_180.
                TerrainType additionalTerrain = GetAdditionalTerrains().Key;

                if (p00 == additionalTerrain)
                    rotationType = RotationType.NONE;
                else if (p01 == additionalTerrain)
                    rotationType = RotationType.DEGREES_90;
                else if (p11 == additionalTerrain)
                    rotationType = RotationType.DEGREES_180;
                else if (p10 == additionalTerrain)
                    rotationType = RotationType.DEGREES_270;
            }
            else if (blockType == BlockType.ALL_PRIMARY)
            {
                rotationType = RotationType.NONE;
            }
            else if (blockType == BlockType.CROSS_PRIMARY)
            {
                TerrainType priorityTerrain = GetPrimaryTerrain();
                TerrainType additionalTerrain = GetAdditionalTerrains().Key;

                // Matched against the primary diagonal plus the first non-primary terrain met in
                // array order. Example: A, B, C, A for p00, p01, p10, p11 gives primary A and
                // additional B at p01, so DEGREES_270.
                if (p00 == priorityTerrain && p11 == priorityTerrain && p01 == additionalTerrain)
                    rotationType = RotationType.DEGREES_270;
                else if (p01 == priorityTerrain && p10 == priorityTerrain && p11 == additionalTerrain)
                    rotationType = RotationType.NONE;
                else if (p11 == priorityTerrain && p00 == priorityTerrain && p10 == additionalTerrain)
                    rotationType = RotationType.DEGREES_90;
                else if (p10 == priorityTerrain && p01 == priorityTerrain && p00 == additionalTerrain)
                    rotationType = RotationType.DEGREES_180;
            }
            else if (blockType == BlockType.TRIAD_TWO_PRIMARY)
            {
                TerrainType primaryTerrain = GetPrimaryTerrain();

                // Same pair-to-rotation table as TWO_PRIMARY. Example: B, A, C, A has primary A at
                // p01 and p11, so NONE.
                if (p01 == primaryTerrain && p11 == primaryTerrain)
                    rotationType = RotationType.NONE;
                else if (p10 == primaryTerrain && p11 == primaryTerrain)
                    rotationType = RotationType.DEGREES_90;
                else if (p10 == primaryTerrain && p00 == primaryTerrain)
                    rotationType = RotationType.DEGREES_180;
                else if (p00 == primaryTerrain && p01 == primaryTerrain)
                    rotationType = RotationType.DEGREES_270;
            }

            return rotationType;
        }

        /// <summary>
        /// Most common terrain, ignoring NONE parts; when counts tie, the descending-count
        /// comparison does not fix which comes first, and an all-NONE block leaves the list empty
        /// so indexing [0] throws.
        /// </summary>
        public TerrainType GetPrimaryTerrain()
        {
            return GetListSortedByTerrainCount(true)[0].Key;
        }

        /// <summary>
        /// Collects the non-primary terrains in array order: Key is the first one met and Value the
        /// last one met that differs from Key. When only one other terrain exists both hold it, and
        /// when none exist both become the primary.
        /// </summary>
        public KeyValuePair<TerrainType, TerrainType> GetAdditionalTerrains()
        {
            TerrainType firstUnknownTerrain = TerrainType.NONE;
            TerrainType secondUnknownTerrain = TerrainType.NONE;

            foreach (TerrainType terrain in m_terrains)
            {
                if (terrain == GetPrimaryTerrain())
                    continue;


                if (firstUnknownTerrain == TerrainType.NONE)
                {
                    firstUnknownTerrain = terrain;
                }

                if (firstUnknownTerrain == terrain)
                {
                    continue;
                }

                secondUnknownTerrain = terrain;
            }

            if (firstUnknownTerrain == TerrainType.NONE)
            {
                firstUnknownTerrain = GetPrimaryTerrain();
            }

            if (secondUnknownTerrain == TerrainType.NONE)
            {
                secondUnknownTerrain = firstUnknownTerrain;
            }

            // For a triad the pair is swapped when p00 == p10 or p10 == p11. Example: A, B, A, C
            // for p00, p01, p10, p11 first collects (B, C), then p00 == p10 flips it to (C, B).
            if (GetBlockType() == BlockType.TRIAD_TWO_PRIMARY)
            {
                if (p00 == p10 || p10 == p11)
                {
                    TerrainType buffer = firstUnknownTerrain;
                    firstUnknownTerrain = secondUnknownTerrain;
                    secondUnknownTerrain = buffer;
                }
            }

            return new KeyValuePair<TerrainType, TerrainType>(firstUnknownTerrain, secondUnknownTerrain);
        }

        #region private

        /// <summary>
        /// Sorts by descending count only, and List.Sort is not stable, so entries with equal
        /// counts have no defined order. Example: A, A, B, NONE with the flag off gives (A, 2)
        /// first, then B and NONE with 1 each in either order.
        /// </summary>
        private List<KeyValuePair<TerrainType, int>> GetListSortedByTerrainCount(bool ignorePartWithoutTerrain)
        {
            Dictionary<TerrainType, int> terrainsCount = GetTerrainsCount(ignorePartWithoutTerrain);
            List<KeyValuePair<TerrainType, int>> sortedTerrains = new List<KeyValuePair<TerrainType, int>>(terrainsCount);

            sortedTerrains.Sort(delegate (KeyValuePair<TerrainType, int> first, KeyValuePair<TerrainType, int> second)
            {
                return second.Value.CompareTo(first.Value);
            }
            );

            return sortedTerrains;
        }

        /// <summary>
        /// Tally per terrain; with ignorePartWithoutTerrain true, NONE parts are skipped, so an
        /// all-NONE block yields an empty dictionary.
        /// </summary>
        private Dictionary<TerrainType, int> GetTerrainsCount(bool ignorePartWithoutTerrain)
        {
            Dictionary<TerrainType, int> terrainsCount = new Dictionary<TerrainType, int>();

            foreach (TerrainType terrain in m_terrains)
            {
                if (ignorePartWithoutTerrain && terrain == TerrainType.NONE)
                    continue;

                if (terrainsCount.ContainsKey(terrain))
                    terrainsCount[terrain] = terrainsCount[terrain] + 1;
                else
                    terrainsCount[terrain] = 1;
            }
            return terrainsCount;
        }

        /// <summary>
        /// Replaces every part equal to terrainForChange, for example every NONE part when
        /// completing a block.
        /// </summary>
        private void ChangeAllPartsWithTerrain(TerrainType terrainForChange, TerrainType terrainType)
        {
            for (int i = 0; i < m_terrains.Length; ++i)
                if (m_terrains[i] == terrainForChange)
                    m_terrains[i] = terrainType;
        }

        /// <summary>
        /// Changes at most one matching part, visiting parts in the order EtherAlgorithm.Shuffle
        /// leaves the index array in; if none match, the block is unchanged.
        /// </summary>
        private void ChangeRandomPartWithTerrain(TerrainType terrainForChange, TerrainType terrainType)
        {
            int[] randomPartsIndex = { (int)BlocksCoordinates.P00, (int)BlocksCoordinates.P01, (int)BlocksCoordinates.P10, (int)BlocksCoordinates.P11 };
            EtherAlgorithm.Shuffle(randomPartsIndex);

            for (int i = 0; i <m_terrains.Length; ++i)
            {
                if (m_terrains[randomPartsIndex[i]] == terrainForChange)
                {
                    m_terrains[randomPartsIndex[i]] = terrainType;
                    return;
                }
            }
        }

        /// <summary>
        /// Logs the four terrains in array order as a single warning line.
        /// </summary>
        public void PrintTerrains()
        {
            string text = string.Empty;
            foreach (TerrainType terrainType in m_terrains)
                text += string.Format("{0} ", terrainType);
            UnityEngine.Debug.LogWarning(string.Format("Terrains: {0}", text));
        }

        /// <summary>
        /// Fills every NONE part with one terrain: the primary when no mandatory terrain is given
        /// and sortedTerrains holds one entry, or the mandatory one when terrainsCount contains it;
        /// otherwise returns false and changes nothing.
        /// </summary>
        private bool CreateTerrain1Square(Dictionary<TerrainType, int> terrainsCount, List<KeyValuePair<TerrainType, int>> sortedTerrains, bool hasMandatoryTerrain, TerrainType mandatoryTerrain)
        {
            if (!hasMandatoryTerrain && sortedTerrains.Count == 1)
            {
                ChangeAllPartsWithTerrain(TerrainType.NONE, GetPrimaryTerrain());
                return true;
            }

            if (hasMandatoryTerrain == true && terrainsCount.ContainsKey(mandatoryTerrain))
            {
                ChangeAllPartsWithTerrain(TerrainType.NONE, mandatoryTerrain);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fills each NONE part from the corner whose indices differ in both digits, when no
        /// mandatory terrain is required or terrainsCount contains it. It returns true even if both
        /// ends of a diagonal were NONE, which leaves both NONE. Example: A, B, NONE, NONE becomes
        /// A, B, B, A.
        /// </summary>
        private bool CreateTerrain2Cross(Dictionary<TerrainType, int> terrainsCount, List<KeyValuePair<TerrainType, int>> sortedTerrains, bool hasMandatoryTerrain, TerrainType mandatoryTerrain)
        {
            if (hasMandatoryTerrain == false || (hasMandatoryTerrain == true && terrainsCount.ContainsKey(mandatoryTerrain)))
            {
                if (p00 == TerrainType.NONE)
                    p00 = p11;
                if (p01 == TerrainType.NONE)
                    p01 = p10;
                if (p10 == TerrainType.NONE)
                    p10 = p01;
                if (p11 == TerrainType.NONE)
                    p11 = p00;

                return true;
            }

            return false;
        }

        #endregion private
    }



}
