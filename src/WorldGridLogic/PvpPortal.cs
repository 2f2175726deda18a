/*
 * PvP portal encounter that holds an opponent army, either given at creation or taken from the
 * local pool. The constructor is private, so portals come only from Create or
 * CreateAndRequestFromServer. CreateAndRequestFromServer fills Army immediately, fires
 * OnArmyReceived and logs the portal opening.
 */
using System;

using UnityEngine;

using static SharedConsts;
using SharedTypes;

using Action = System.Action;
using ArmyDescription = SharedTypes.ArmyDescription;

using Common.Logger;
using Common.Logger.Writers;



namespace WorldGridLogic {
    public class PvpPortal : Encounter {
        private static readonly Logger _log = Logger.@get(typeof(PvpPortal), false);

        public override EncounterType EncounterType {
            get {
                return EncounterType.PVP_PORTAL;
            }
        }

        public ArmyDescription Army { get; private set; }

        public Action OnArmyReceived;

        public bool IsReady {
            get {
                return Army != null;
            }
        }

        public bool IsRequestSent { get; private set; }

        public ServerResponseCodes ResponseCode { get; private set; }

        private PvpPortal(bool callPlay) {
            CallControllerPlay = callPlay;
        }

        /// <summary>
        /// Takes the army synchronously from the local pool, so OnArmyReceived fires before this
        /// returns; when called from CreateAndRequestFromServer, no listener can be attached yet.
        /// </summary>
        public void RequestFromServer() {
            Army = LocalApvpPool.GetArmyPortalPvP();

            if (OnArmyReceived != null) {
                OnArmyReceived();
            }
			
			Kontagent.PortalLog.OnRedPortalOppened((int) Army.armyId);
        }

        public static PvpPortal Create(ArmyDescription army, bool callPlay) {
            var portal = new PvpPortal(callPlay);
            portal.Army = army;
            return portal;
        }

        public static PvpPortal CreateAndRequestFromServer(bool callPlay) {
            var portal = new PvpPortal(callPlay);
            portal.RequestFromServer();
            return portal;
        }

        public bool CallControllerPlay { get; set; }
    }
}
