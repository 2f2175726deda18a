/*
 * Drives periodic server refreshes from a per-tick call, ProceedServerDataUpdate, by comparing its
 * own _isOnline flag with OnlineStatus.isOnlineAndAuthorized to detect transitions. On going
 * online it preloads both request timers to their full periods so game-coefficient and remote-data
 * requests fire on that same tick, and it forces server-time and inactivity-time requests. While
 * online the timers accumulate deltaTime and reset to zero each time they reach their period.
 * While offline a separate timer runs, and once it passes GAME_COEFF_OFFLINE_LIFETIME it replaces
 * GameCoefficients.Instance with a fresh object, once per offline spell.
 */
using System;
using Common.Logger;
using SharedTypes;

namespace Logic
{
    public class ServerDataUpdateManager
    {
        private static readonly Logger _log = Logger.get(typeof(ServerDataUpdateManager), false);
        /// <summary>
        /// Periods are compared against summed deltaTime values, so they share deltaTime's unit;
        /// being public static, they can be changed at run time.
        /// </summary>
        public static int GAME_COEFF_UPDATE_PERIOD = 300;
        public static int REMOTE_DATA_UPDATE_PERIOD = 10;
        public static int GAME_DATA_UPDATE_PERIOD = 10;
        public static int GAME_COEFF_OFFLINE_LIFETIME = 3600;

        double _checkGameCoeffTimer = 0;
        double _checkRemoteDataTimer = 0;
        double _dropGameCoeffTimer = 0;

        public Action<RemoteData> onRemoteDataReceived
        {
            get; set;
        }

        bool _isOnline = false;
        /// <summary>
        /// Starts true so the offline timer below can't drop coefficients until the manager has
        /// been online and then gone offline.
        /// </summary>
        bool _gameCoeffDropped = true;

        public void ProceedServerDataUpdate(double deltaTime, double time)
        {
            bool setLastRequestTimeToZero = false;

            if (!_isOnline && OnlineStatus.isOnlineAndAuthorized)
            {
                _isOnline = true;

                // Preloading each timer to its period makes the >= checks below pass on this same
                // call.
                _checkGameCoeffTimer = GAME_COEFF_UPDATE_PERIOD;
                _checkRemoteDataTimer = REMOTE_DATA_UPDATE_PERIOD;
                setLastRequestTimeToZero = true;
            }
            else if (_isOnline && !OnlineStatus.isOnlineAndAuthorized)
            {
                _isOnline = false;
                // The offline lifetime is counted from the moment of losing the online or
                // authorized state.
                _dropGameCoeffTimer = 0;
                _gameCoeffDropped = false;
            }

            if (_isOnline)
            {
                _checkGameCoeffTimer += deltaTime;
                _checkRemoteDataTimer += deltaTime;

                if (_checkGameCoeffTimer >= GAME_COEFF_UPDATE_PERIOD)
                {
                    _checkGameCoeffTimer = 0;
                    GameCoefficientsRequestLogicTask.forceRequestAndCache();
                }

                if (_checkRemoteDataTimer >= REMOTE_DATA_UPDATE_PERIOD)
                {
                    _checkRemoteDataTimer = 0;
                    // The callback checks onRemoteDataReceived when data arrives, so a handler set
                    // after the request was sent still gets the result.
                    RequestRemoteDataTask.forceRequestAndCache().onReceived = r =>
                    {
                        if (onRemoteDataReceived != null)
                        {
                            onRemoteDataReceived(r);
                        }
                    };
                    RequestGoodsLogicTask.forceRequestAndCache();
                    RequestStoreLayoutLogicTask.forceRequestAndCache();
                    RequestOfferBundleLogicTask.forceRequestAndCache();
                }

                if (setLastRequestTimeToZero)
                {
                    ServerTimeRequestTask.forceRequestAndCache();
                    InactivityTimeRequestTask.forceRequestAndCache();
                }
                else
                {
                    // On ticks without a fresh login, a cached server-time request in the Failure
                    // state is re-sent, so a failed request is retried every tick until its state
                    // changes.
                    var serverRequest = ServerTimeRequestTask.getCachedRequestOrCreate();

                    if (serverRequest.state == ServerTimeRequestTask.State.Failure)
                    {
                        ServerTimeRequestTask.forceRequestAndCache();
                    }
                }
            }
            else
            {
                _dropGameCoeffTimer += deltaTime;

                // With a lifetime of 3600 and a deltaTime of 0.5 per tick, the drop happens on the
                // 7200th offline tick and then not again until the next online-to-offline
                // transition.
                if (_dropGameCoeffTimer >= GAME_COEFF_OFFLINE_LIFETIME && !_gameCoeffDropped)
                {
                    GameCoefficients.Instance = new GameCoefficients();
                    _gameCoeffDropped = true;
                }
            }

        }
    }
}
