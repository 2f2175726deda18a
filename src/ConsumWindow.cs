/*
 * Asks the player to confirm buying a goods package from an offer, then either queues the purchase
 * or sends them to an ether offer when their ether balance is too low. SetContent must run first:
 * it stores the package, the offer and the store request task, refreshes the daily-scaled cost and
 * icons, and starts a countdown to the next server-day boundary. Crystal purchases and the 24-hour
 * timer event call SetContent again with the stored objects. Showing and hiding the window also
 * switch the layout of the shared resources panel.
 */
using System;
using Logic;
using SharedTypes;
using UnityEngine;
using Social;
using Veltelix.Common;


class ConsumWindow : UIWindow
{
    [SerializeField]
    private PriceReminder m_priceReminder;
    [SerializeField]
    private UISprite m_sprite;
    [SerializeField]
    private UISprite m_infoSprite;
    [SerializeField]
    private string m_etherWindIcon;
    [SerializeField]
    private string m_crystalsIcon;
    [SerializeField]
    private string m_etherWindInfoIcon;
    [SerializeField]
    private string m_crystalsInfoIcon;
    [SerializeField]
    private ServerTimeRequestTask m_storeRequestTask;
    [SerializeField]
    private GoodsPackage m_goodsPackage;
    [SerializeField]
    private TimerBehaviour m_timer;
    [SerializeField]
    private UIButton2 m_buttonCancel;
    [SerializeField]
    private UIButton2 m_buttonBuy;
    /// <summary>
    /// Cost computed by the last SetContent call; the crystal-purchase handler reports this value
    /// before it refreshes.
    /// </summary>
    private int m_cost;
    private OfferPackage m_offerPackage;

    private enum CurrencyKind
    {
        Crystals = 0
        , EtherWinds
    }

    /// <summary>
    /// Queues a purchase task on the session task manager for the stored offer, covering the full
    /// quantity of the given package.
    /// </summary>
    void mf_purchaseGoods(GoodsPackage goodsPackage)
    {
        TaskManager taskManager = GameCore.Session.TaskManager;
        PurchaseLogicTask task = new PurchaseLogicTask(m_offerPackage, goodsPackage, goodsPackage.quantity, -1);
        taskManager.addTask(task);
    }


    public void SetContent(GoodsPackage goodsPackage, OfferPackage offerPackage, ServerTimeRequestTask storeRequestTask)
    {
        m_storeRequestTask = storeRequestTask;
        m_goodsPackage = goodsPackage;
        m_offerPackage = offerPackage;

        m_cost = 0;

        //==================== UPDATE COST =======================

        if (goodsPackage.crystalGoods.Count > 0)
        {
            // Crystal goods recalculate their cost from today's crystal count and the order of the
            // highest unlocked main mission. Ether-wind goods do the same below with today's
            // ether-wind count. When a package has both, crystals win.
            m_goodsPackage.UpdateCrystalsCost(UserData.Stats.crystalsToday, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));
            m_timer.setString(TextStorage.ParseAndFormat("Offer_timer_key", UserData.Stats.crystalsToday));
            m_sprite.spriteName = m_crystalsIcon;
            m_infoSprite.spriteName = m_crystalsInfoIcon;
        }
        else if (goodsPackage.etherWindGoods.Count > 0)
        {
            m_goodsPackage.UpdateCrystalsCost(UserData.Stats.etherWindToday, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));
            m_timer.setString(TextStorage.ParseAndFormat("Offer_timer_key", UserData.Stats.etherWindToday));
            m_sprite.spriteName =  m_etherWindIcon;
            m_infoSprite.spriteName =  m_etherWindInfoIcon;
        }

        //==================== FILL INFO =======================

        if (goodsPackage != null)
        {
            m_cost = goodsPackage.GetActualCrystalsCost();
            m_priceReminder.SetContent(goodsPackage.resourceType, goodsPackage.GetActualCrystalsCost().ToString(), goodsPackage.quantity);
        }
        m_timer.gameObject.SetActive(true);

        // The server time is rounded down to the start of its day and one day is added, giving the
        // next midnight. This window's timer and the shared 24-hour goods updater both count down
        // to that moment.
        DateTime d_today = TimeManager.getDateTimeFromUnixTime(m_storeRequestTask.serverTime).StartOfDay();
        int unixTomorrow = TimeManager.convertDateTimeToUnixTime(d_today.AddDays(1));
        m_timer.setTimeTo(unixTomorrow);

        GoodsUpdaterTimer24.instance.timeLimit = unixTomorrow;
        GoodsUpdaterTimer24.instance.timerActive = true;

        m_timer.setServerTime(m_storeRequestTask);

        // Resizes both sprites to their native size, since their sprite names were changed above.
        m_sprite.MakePixelPerfect();
        m_infoSprite.MakePixelPerfect();
    }

    override protected void onAwake()
    {
        getEventListener(m_buttonBuy).onClick = delegate
        {
            // The window is hidden before the branch, so both the redirect and the purchase happen
            // with it closed.
            hide(UIWindow.WindowMode.Animated);

            // Consumable packages use the daily-scaled actual cost and other packages use their
            // flat cost. The redirect passes this full amount, not the shortfall.
            int neededCrystals = (!m_goodsPackage.IsConsumables()) ? m_goodsPackage.cost : m_goodsPackage.GetActualCrystalsCost();

            if (UserData.Stats.Ether < neededCrystals)
            {
                MetagameGui.TransitionToEtherOffer(neededCrystals);
            }
            else
            {
                mf_purchaseGoods(m_goodsPackage);
            }
        };

        m_buttonCancel.onAction += delegate
        {
            hide(WindowMode.Animated);
        };
        bindInputEvent(InputEvent.ButtonBack, m_buttonCancel);

        // These global listeners are added once, on awake. Both handlers ignore events until
        // SetContent has stored a store request task.
        GameCore.Session.globalEventSystem.addListener<Ether.Events.CrystalsBought>(_onCrystalsBought);
        GameCore.Session.globalEventSystem.addListener<Ether.Events.Timer24Complete>(_onTimerCompleted);
    }

    void _onCrystalsBought(Ether.Events.CrystalsBought evt)
    {
        if (m_storeRequestTask != null)
        {
            if (m_goodsPackage != null)
            {
                m_goodsPackage.UpdateCrystalsCost(evt.quantity, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));

                // Reports m_cost from before the SetContent refresh below, and only for crystal
                // goods while the battle state is not Idle.
                if (m_goodsPackage.crystalGoods.Count > 0 && Battle.State != Battle.StateType.Idle)
                    Kontagent.BattleLog.OnCrystalBought(m_cost, UserData.Stats.allDaysCrystals);
            }
            
            SetContent(m_goodsPackage, m_offerPackage, m_storeRequestTask);
        }
    }

    void _onTimerCompleted(Ether.Events.Timer24Complete evt)
    {
        if (m_storeRequestTask != null)
        {
            SetContent(m_goodsPackage, m_offerPackage, m_storeRequestTask);
            // Runs after SetContent, so this deadline replaces the one set there. It moves the
            // deadline 24 * 60 * 60 = 86400 seconds, one day, past the timer's timeLimit.
            m_timer.setTimeTo(m_timer.timeLimit + 24 * 60 * 60);
        }
    }

    /// <summary>
    /// On the mission map the resources panel moves to the map layer and is shown. In the battle
    /// arena it switches to ether mode instead. onWindowHide undoes each branch.
    /// </summary>
    override protected void onWindowShow()
    {
        if (EoUIRoot.get<MissionMap>().isActive())
        {
            EoUIRoot.get<ResourcesPanel>().setLayer(ResourcesPanel.Layer.MissionMap);
            EoUIRoot.get<ResourcesPanel>().show(WindowMode.Animated);
        }
        else if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.BattleArena)
        {
            EoUIRoot.get<ResourcesPanel>().battleResourceMode = ResourcesPanel.Mode.Ether;
            EoUIRoot.get<ResourcesPanel>().setLayer(ResourcesPanel.Layer.MissionMap);
        }
    }

    override protected void onWindowHide()
    {
        if (EoUIRoot.get<MissionMap>().isActive())
        {
            EoUIRoot.get<ResourcesPanel>().hide(WindowMode.Animated);
        }
        else if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.BattleArena)
        {
            EoUIRoot.get<ResourcesPanel>().battleResourceMode = ResourcesPanel.Mode.Crystals;
            EoUIRoot.get<ResourcesPanel>().setLayer(ResourcesPanel.Layer.Default);
        }
    }
}
