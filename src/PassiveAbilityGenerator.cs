/*
 * Picks a random passive ability for a setting or a terrain from weighted, serializable tables.
 * Three lists group per-terrain variant tables under the three settings, and each list starts with
 * three empty terrain entries that Unity serialization or protobuf fills in. Generate(setting)
 * rolls one of the setting's three terrains. Generate(terrain) finds that terrain's table through
 * GetVariant, and the table's GetRandom makes a weighted draw whose variant id becomes a new
 * PassiveAbility. One static Random is shared by all instances.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

[Serializable][ProtoContract]
public class PassiveAbilityGenerator
{
    [Serializable][ProtoContract]
    class Variant
    {
        /// <summary>
        /// A new variant has id -1 and weight 1 until serialized data overwrites them.
        /// </summary>
        [UnityEngine.SerializeField][ProtoMember(1)] int m_id = -1;       
        [ProtoMember(2)][UnityEngine.SerializeField] int m_weight = 1;

        public Variant() {}

        public int Id { get { return m_id; } }
        public int Weight { get { return m_weight; } }


        /// <summary>
        /// Copies both fields into a fresh instance, so later changes to one object leave the other
        /// untouched.
        /// </summary>
        public Variant Clone () {
            Variant clone = new Variant ();
            clone.m_id = this.m_id;
            clone.m_weight = this.m_weight;
            return clone;
        }
    }

    [Serializable][ProtoContract]
    class VariantsForTerrain
    {
        [UnityEngine.SerializeField][ProtoMember(1)] SharedTypes.TerrainType m_terrain;
        [UnityEngine.SerializeField][ProtoMember(2)] List<Variant> m_variants = new List<Variant> ();

        public VariantsForTerrain() {}

        public VariantsForTerrain (SharedTypes.TerrainType terrainType) {
            m_terrain  = terrainType;
        }

        public int Count {
            get { return m_variants.Count;}
        }

        public SharedTypes.TerrainType Terrain {
            get {
                return m_terrain;
            }
            set {
                m_terrain = value;
            }
        }

        /// <summary>
        /// Weighted draw: it sums all weights, rolls r in 1..total, then walks the list until the
        /// running sum reaches r. Example: weights 2, 1, 3 give a total of 6; r of 1–2 picks the
        /// first, 3 the second and 4–6 the third. An empty list or all-zero weights return null.
        /// </summary>
        public Variant GetRandom ()
        {
            int totalWeight = 0;
            foreach (var variant in m_variants)
                totalWeight += variant.Weight;
            if (totalWeight == 0)
                return null;
            int r = s_random.Next(1, totalWeight + 1);

            int sum = 0;
            foreach (var variant in m_variants)
            {
                sum += variant.Weight;
                if (sum >= r)
                    return variant;
            }
            return null;
        }
    }

    /// <summary>
    /// OverwriteList makes protobuf-net replace these default entries on deserialization instead of
    /// appending to them. Without it the three empty defaults would stay in front and GetVariant
    /// would match them first.
    /// </summary>
    [UnityEngine.SerializeField][ProtoMember(1, OverwriteList = true)] List<VariantsForTerrain> m_chaot = new List<VariantsForTerrain> 
    {
        new VariantsForTerrain(SharedTypes.TerrainType.LAVA),
        new VariantsForTerrain(SharedTypes.TerrainType.FIELD),
        new VariantsForTerrain(SharedTypes.TerrainType.ROCK)
    };
    [UnityEngine.SerializeField][ProtoMember(2, OverwriteList = true)] List<VariantsForTerrain> m_kinet = new List<VariantsForTerrain> 
    {
        new VariantsForTerrain(SharedTypes.TerrainType.MOUNTAINS),
        new VariantsForTerrain(SharedTypes.TerrainType.ICE),
        new VariantsForTerrain(SharedTypes.TerrainType.SNOW)
    };
    [UnityEngine.SerializeField][ProtoMember(3, OverwriteList = true)] List<VariantsForTerrain> m_vital = new List<VariantsForTerrain> 
    {
        new VariantsForTerrain(SharedTypes.TerrainType.FOREST),
        new VariantsForTerrain(SharedTypes.TerrainType.LAKE),
        new VariantsForTerrain(SharedTypes.TerrainType.GLADE)
    };

    /// <summary>
    /// Seeded from the millisecond part of the current UTC time, so the seed lies in 0–999.
    /// </summary>
    static Random s_random = new Random(DateTime.UtcNow.Millisecond);

    /// <summary>
    /// Create random pasive ability for setting
    /// </summary>
    /// <returns>Pasive ability, id -1 - if no corresponded element, null - empty setting.</returns>
    public PassiveAbility Generate (SharedTypes.SettingType setting) {
        // r is 0, 1 or 2, because the upper bound is exclusive. It picks one of the setting's
        // three terrains with equal chance, whether or not that terrain holds variants. An unknown
        // setting falls through to null.
        int r = s_random.Next (0, 3);
        switch (setting) {
        case SharedTypes.SettingType.CHAOT:
        if (r == 0) return Generate (SharedTypes.TerrainType.LAVA);
        if (r == 1) return Generate (SharedTypes.TerrainType.FIELD);
        if (r == 2) return Generate (SharedTypes.TerrainType.ROCK);
            break;
        case SharedTypes.SettingType.VITAL:
            if (r == 0) return Generate (SharedTypes.TerrainType.FOREST);
            if (r == 1) return Generate (SharedTypes.TerrainType.LAKE);
            if (r == 2) return Generate (SharedTypes.TerrainType.GLADE);
            break;
        case SharedTypes.SettingType.KINET:
            if (r == 0) return Generate (SharedTypes.TerrainType.MOUNTAINS);
            if (r == 1) return Generate (SharedTypes.TerrainType.ICE);
            if (r == 2) return Generate (SharedTypes.TerrainType.SNOW);
            break;
        default:
            break;
        }
        return null;
    }

    /// <summary>
    /// Create random passive ability for terrain
    /// </summary>
    /// <returns>Pasive ability, null means - no correspond element for terrain</returns>
    public PassiveAbility Generate (SharedTypes.TerrainType terrain) {
        // Null comes back both when no table holds this terrain and when its table yields no
        // variant.
        var variant = GetVariant (terrain);
        if (variant == null)
            return null;
        return new PassiveAbility (variant.Id);
    }

    /// <summary>
    /// True only when every table in all three lists has no variants at all. Zero-weight variants
    /// still count, so a generator that is not empty can still return null from Generate.
    /// </summary>
    public bool IsEmpty {
        get {
            foreach (var vft in m_chaot) {
                if (vft.Count > 0)
                    return false;
            }
            foreach (var vft in m_kinet) {
                if (vft.Count > 0)
                    return false;
            }
            foreach (var vft in m_vital) {
                if (vft.Count > 0)
                    return false;
            }
            return true;
        }
    }         

    /// <summary>
    /// Searches the lists in the fixed order chaot, kinet, vital and draws from the first table
    /// whose terrain matches, so a later table with the same terrain is never used.
    /// </summary>
    Variant GetVariant (SharedTypes.TerrainType terrain) 
    {
        foreach (var vft in m_chaot) {
            if (vft.Terrain == terrain)
                return vft.GetRandom ();
        }
        foreach (var vft in m_kinet) {
            if (vft.Terrain == terrain)
                return vft.GetRandom ();
        }
        foreach (var vft in m_vital) {
            if (vft.Terrain == terrain)
                return vft.GetRandom ();
        }
        return null;
    }
}
