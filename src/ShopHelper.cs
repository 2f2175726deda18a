/*
 * Writes a package's price into a label, followed by a currency symbol tag for gold, ether and
 * friends points. Consumable packages show their recomputed crystal cost, free packages a
 * localized text and others their cost string; crystals and ether wind as resource type throw
 * NotImplementedException.
 */
using Veltelix.Common;
using System;
using SharedTypes;
using UnityEngine;

public static class ShopHelper
{
    private static readonly string SYMBOL_ETHER = "shop_currency_ether";
    private static readonly string SYMBOL_MATTER = "shop_currency_matter";
    private static readonly string SYMBOL_HONOR = "shop_currency_honor";

    /// <summary>
    /// Устанавливает цену пакета с соответствующей валютой
    /// </summary>
    public static void setPriceAndCurrency(GoodsPackage package, UILabelSymbolDrawer symbolLabel)
    {
        // Types not listed, such as FREE or REAL_MONEY, leave the symbol empty, so the label shows
        // the price alone.
        string currencySymbol = string.Empty;
        switch (package.resourceType)
        {
            case UserResource.GOLD:
                currencySymbol = SYMBOL_MATTER;
                break;
            case UserResource.ETHER:
                currencySymbol = SYMBOL_ETHER;
                break;

            case UserResource.FRIENDS_POINTS:
                currencySymbol = SYMBOL_HONOR;
                break;
            case UserResource.CRYSTALS:
                throw new System.NotImplementedException("Crystals not implemented");
            case UserResource.ETHER_WIND:
                throw new System.NotImplementedException("Ether wind not implemented");
        }

        string priceStr = string.Empty;

        if (package.IsConsumables())
        {
            // Both updates pass today's crystal or ether wind count and the order of the highest
            // unlocked main mission before the actual cost is read.
            if (package.crystalGoods.Count > 0)
            {
                package.UpdateCrystalsCost(UserData.Stats.crystalsToday, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));
            }
            if (package.etherWindGoods.Count > 0)
            {
                package.UpdateCrystalsCost(UserData.Stats.etherWindToday, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));
            }
            priceStr = package.GetActualCrystalsCost().ToString();

        }
        else if (package.resourceType == UserResource.FREE)
        {
            priceStr = TextStorage.GetText("get_free_offer");
        }
        else
        {
            priceStr = package.costString;
        }

        if (string.IsNullOrEmpty(currencySymbol))
        {
            symbolLabel.label.text = priceStr;
        }
        else
        {
            // Price 50 in gold gives 50 [shop_currency_matter].
            symbolLabel.label.text = string.Format("{0} [{1}]", priceStr, currencySymbol);
        }

        symbolLabel.calculateNow = true;
    }
}
