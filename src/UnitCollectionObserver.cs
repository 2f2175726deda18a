/*
 * Records which unit template ids the player has obtained: after InitEvents registers it, each
 * UnitObtainedEventData whose UnitId is not yet in UserData.Stats.UniqueUnits adds it and
 * dispatches NewUniqueUnitObtained with the new unique count. Instance lazily creates a shared
 * object; OnUniqueObtained is registered but does nothing.
 */
using Veltelix.BattleLogic;
using Ether.Events;
using System;

public class UnitCollectionObserver
{
    private static UnitCollectionObserver m_instance = null;

    public UnitCollectionObserver(){}

    public static UnitCollectionObserver Instance 
    {
        get
        {
            if (m_instance == null)
                m_instance = new UnitCollectionObserver();

            return UnitCollectionObserver.m_instance;
        }
    }

    public void InitEvents()
    {
        GameCore.Session.globalEventSystem.addListener<UnitObtainedEventData>(OnUnitObtained);
        GameCore.Session.globalEventSystem.addListener<NewUniqueUnitObtained>(OnUniqueObtained);
    }

    public void OnUnitObtained(UnitObtainedEventData evnt_data)
    {
        if (!UserData.Stats.UniqueUnits.Contains(evnt_data.unitInstance.UnitId))
        {
            UserData.Stats.UniqueUnits.Add(evnt_data.unitInstance.UnitId);
            // The count is read after the add, so the first unique unit reports 1.
            GameCore.Session.globalEventSystem.dispatch(new NewUniqueUnitObtained(evnt_data.unitInstance, UserData.Stats.UniqueUnits.Count));
        }
    }

    public void OnUniqueObtained(NewUniqueUnitObtained evnt_data)
    {
    }
}
