/*
 * Describes one store item: id, name, icon, a price in gold and real money, an ItemType, and lists
 * of unit grants and resource grants. Fields are serialized and exposed read-only, and the
 * description is pulled from a store text table by id. Static Get and Exist consult the shared
 * StorageBase<StoreItemData> instance. The nested price, unit and resource classes each copy
 * themselves field by field in Clone.
 */
using System.Collections.Generic;
using UnityEngine;
using SharedTypes;
using System;
using System.Collections.ObjectModel;
using Common;
using Veltelix.Common;

[Serializable]
public class StoreItemData : IStorageData
{
    public const int LENGTH = 3;

    public enum ItemType
    {
        Unit,
        Resources
    }

    [SerializeField]
    private int m_id = -1;
    [SerializeField]
    private string m_name = string.Empty;
    [SerializeField]
    private PriceClass m_price = new PriceClass();
    [SerializeField]
    private ItemType m_itemType = ItemType.Resources;
    [SerializeField]
    private List<UnitItem> m_units = new List<UnitItem>();
    [SerializeField]
    private List<ResourceItem> m_resources = new List<ResourceItem>();
    [SerializeField]
    private string m_icon = string.Empty;

    /// <summary>
    /// Only Id and Name carry table serializer attributes, and only they have protected setters.
    /// </summary>
    [TableSerializer.TableParameter("Id", 1, 0, TableSerializer.Option.None)]
    public int Id { get { return m_id; } protected set { m_id = value; } }
    [TableSerializer.TableParameter("Name", 2, 0, TableSerializer.Option.None)]
    public string Name { get { return m_name; } protected set { m_name = value; } }
    public string Desc
    {
        get { return TextStorage.StoreItems[m_id].Desc; }
    }
    public string Icon { get { return m_icon; } }
    public ItemType Type { get { return m_itemType; } }
    /// <summary>
    /// Units and Resources wrap the live lists read-only, so callers cannot add or remove entries,
    /// while Price hands out the stored object itself.
    /// </summary>
    public ReadOnlyCollection<UnitItem> Units { get { return m_units.AsReadOnly(); } }
    public ReadOnlyCollection<ResourceItem> Resources { get { return m_resources.AsReadOnly(); } }
    public PriceClass Price { get { return m_price; } }

    public StoreItemData()
    {
    }

    public static StoreItemData Get(int id)
    {
        return StorageBase<StoreItemData>.Instance.Get(id);
    }

    public static bool Exist(int id)
    {
        return StorageBase<StoreItemData>.Instance.Contains(id);
    }

    [Serializable]
    public class PriceClass
    {
        [SerializeField]
        private int m_gold;
        [SerializeField]
        private int m_realMoney;

        public int Gold { get { return m_gold; } }
        public int RealMoney { get { return m_realMoney; } }

        /// <summary>
        /// Copies both amounts into a new object, so the copy is independent of the stored price.
        /// </summary>
        public PriceClass Clone()
        {
            PriceClass clone = new PriceClass();
            clone.m_gold = m_gold;
            clone.m_realMoney = m_realMoney;
            return clone;
        }
        
    }

    [Serializable]
    public class UnitItem
    {
        [SerializeField]
        private int m_unitId = -1;
        public int UnitId { get { return m_unitId; } }
        /// <summary>
        /// Checks the unit table on every call, so the result follows whatever unit data is
        /// currently loaded.
        /// </summary>
        public bool IsValid { get { return UnitData.Exist(UnitId); } }
        [SerializeField]
        private int m_EtherChance = 0;
        public int EtherChance { get { return m_EtherChance; } protected set { m_EtherChance = value; } }
        public UnitItem Clone()
        {
            UnitItem clone = new UnitItem();
            clone.m_unitId = m_unitId;
            clone.m_EtherChance = m_EtherChance;
            return clone;
        }

        public bool checkEtherChance()
        {
            // Rolls the stored EtherChance, which defaults to 0, through MathMisc.checkChance.
            return MathMisc.checkChance(m_EtherChance);
        }
    }

    [Serializable]
    public class ResourceItem
    {
        public enum OperationType
        {
            Increment,
            Restore
        }

        /// <summary>
        /// The defaults describe an ETHER increment of 0 until serialized values replace them.
        /// </summary>
        [SerializeField]
        private UserResource m_resource = UserResource.ETHER;
        public UserResource ResourceType { get { return m_resource; } }

        [SerializeField]
        private OperationType m_operation = OperationType.Increment;
        public OperationType Operation { get { return m_operation; } }

        [SerializeField]
        private int m_quantity = 0;
        public int Quantity { get { return m_quantity; } }

        public ResourceItem Clone()
        {
            ResourceItem clone = new ResourceItem();
            clone.m_resource = m_resource;
            clone.m_operation = m_operation;
            clone.m_quantity = m_quantity;
            return clone;
        }
    }
}
