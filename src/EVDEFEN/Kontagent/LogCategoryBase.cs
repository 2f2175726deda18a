/*
 * Base for analytics categories that send events through the global Kontagent.SendEvent together
 * with progress and device context. Derived classes supply the group name and call one of the
 * SendEvent overloads, all of which end in the four-argument one. That method works out a progress
 * level from completed main missions and a mission label from GetMissionNumberString. It then
 * fills the data dictionary with version, connectivity, device, OS, login, revenue and IP fields
 * and forwards everything. The static SendEnabled flag is shared by every derived category and
 * stops all sending when false.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharedTypes;
using UnityEngine;

namespace EVDEFEN.Kontagent
{
    public abstract class LogCategoryBase
    {
        // Статичный флаг, позволяющий запретить все отправки
        // Например, его можно использовать при выключении аналитики флагом конфига
        public static bool SendEnabled = true;

        // Группа событий, обязана переопределяться в наследниках
        protected abstract string Category { get; }

        // Метод, позволяющий отправлять сообщения без доп. данных
        protected void SendEvent(string eventName, int v = 1)
        {
            // Passes a null dictionary, which the main overload replaces with a new one before it
            // adds the context fields.
            SendEvent(eventName, null, v);
        }

        // Метод, позволяющий отправлять сообщения с доп. данными (максимум 20 значений)
        protected void SendEvent(string eventName, Dictionary<string, string> data, int v = 1)
        {
            // Sends with no subcategory.
            SendEvent(eventName, null, data, v);
        }

        protected void SendEvent(string eventName, string subCategory, Dictionary<string, string> data, int v = 1)
        {
            if (!SendEnabled)
            {
                return;
            }

            if (string.IsNullOrEmpty(eventName))
            {
                Debug.LogError("EventName is empty");
                return;
            }

            // Менеджер UserData инициализируется с самого старта, а инициализация происходит после загрузки мета данных.
            // Сообщения будут посылаться только после гарантированной инициализации, таким образом краша быть не должно.
            // По-хорошему, nullreference выбрасывать не должно, потому что эти поля инициализируются в конструкторе UserData,
            // но я решил просто убедиться в том, чтобы точно ничего не сломалось. Важно не потерять сообщения об ошибках, потому
            // что видеть краши гораздо приоритетнее.

            int minIndex = 1;
            ReadOnlyCollection<GameMission> mainMissions = GameParamStorage.mainMissions;
            string defaultValue = string.Empty;

            if (UserData.Stats != null && UserData.Stats.CompletedMissions != null)
            {
                // With no completed missions, the level is the 1-based position of the current
                // mission in the main list, so a current mission at index 4 gives 5. If the
                // current mission is not a main mission, the level stays 1.
                if (UserData.Stats.CompletedMissions.Count == 0)
                {
                    for (int i = 0; i < mainMissions.Count; i++)
                    {
                        if (mainMissions[i].Id == UserData.Stats.CurrentMissionId)
                        {
                            if (minIndex < i + 1)
                            {
                                minIndex = i + 1;
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Otherwise the level is one past the furthest completed main mission, so
                    // completed missions at indexes 0 and 3 give max(2, 5) = 5. Completed ids not
                    // found among the main missions are ignored, and the starting value of 1 is
                    // the floor.
                    foreach (int completedMissionId in UserData.Stats.CompletedMissions)
                    {
                        for (int i = 0; i < mainMissions.Count; i++)
                        {
                            if (mainMissions[i].Id == completedMissionId)
                            {
                                if (minIndex < i + 2)
                                {
                                    minIndex = i + 2;
                                }
                                break;
                            }
                        }
                    }
                }
                // The label is built only inside this branch, because GetMissionNumberString reads
                // UserData.Stats without checking it for null.
                defaultValue = GetMissionNumberString(mainMissions);
            }
            else
            {
                // Missing stats are marked with level -1 and the label UNDEF, and the event is
                // still sent.
                minIndex = -1;
                defaultValue = "UNDEF";                
            }

            if (data == null)
            {
                // A caller's dictionary is filled in place, so it gains the context keys below,
                // and any of its own entries under those keys are overwritten.
                data = new Dictionary<string, string>();
            }

            data["version"] = string.Format("{0} {1}", VersionNumber.AppSign, VersionNumber.ServerVersionString);
            data["online"] = RemoteWebService.IsOnline ? "true" : "false";
            data["device"] = SystemInfo.deviceModel;
            data["os"] = SystemInfo.operatingSystem;

            if (UserData.Stats != null)
            {
                // Login times at or before TimeManager.originTime are logged and left out instead
                // of being converted.
                if (UserData.Stats.FirstLoginTime > TimeManager.originTime)
                {
                    data["first_login_time"] = TimeManager.convertDateTimeToUnixTime(UserData.Stats.FirstLoginTime).ToString();
                }
                else
                {
                    Debug.Log("strange time in first login time, skipping it : " + UserData.Stats.FirstLoginTime);
                }
                
                data["this_session_login_time"] = UserData.Stats.ThisSessionLoginServerTime.ToString();
                data["first_revenue_ts"] = UserData.Stats.firstPurchaseTs.ToString();
                data["last_revenue_ts"] = UserData.Stats.lastPurchaseTs.ToString();                
                data["total_revenue"] = UserData.Stats.totalSpending.ToString();
            }

            // The IP is added only when the session has a non-empty one.
            var ip = GameCore.Session.clientIP;
            if (!string.IsNullOrEmpty(ip))
            {
                data["ip"] = ip;
            }

            // The mission label fills the slot where CategoryBase sends its episode suffix, and
            // the subcategory fills the mission slot. The level is cast to byte, which keeps
            // values up to 255 and, unless overflow checking is enabled, turns the -1 marker into
            // 255.
            global::Kontagent.SendEvent(Category, defaultValue, subCategory, eventName, data, v, (byte)minIndex);
        }

         /// <summary>
         /// Builds a label for the current mission. It is the mission's 1-based position in the
         /// main list, that position plus s for a side mission that branches off a main mission,
         /// the DevName or e plus the id for an event mission, and the bare id in every other case.
         /// </summary>
         private string GetMissionNumberString(ReadOnlyCollection<GameMission> mainMissions)
        {
            int num = 1;
            for (int index = 0; index < mainMissions.Count; index++)
            {
                // num stays equal to index + 1, so a current mission at index 2 returns "3".
                if (mainMissions[index].Id == UserData.Stats.CurrentMissionId)
                    return num.ToString();

                foreach (int addNextMission in mainMissions[index]._nextMissions)
                {
                    if (addNextMission == UserData.Stats.CurrentMissionId)
                    {
                        // A match in _nextMissions counts as a side branch only when it is not the
                        // following main mission and the source mission is not the last one, so a
                        // branch from index 2 returns "3s". A match equal to the next main mission
                        // just breaks, and the next pass returns that mission's own number.
                        bool flag = index + 1 < mainMissions.Count && !(addNextMission == mainMissions[index + 1].Id);
                        if (flag)
                            return string.Format("{0}s", num);
                        break;
                    }
                }
                ++num;
            }
            // Missions not reached through the main list fall through to a storage lookup, and a
            // null result or a non-event episode gives the plain id.
            GameMission gameMission = StorageBase<GameMission>.Instance.Get(UserData.Stats.CurrentMissionId);
            if (gameMission != null && gameMission.episode.type == GameEpisode.Type.Event)
            {
                if (string.IsNullOrEmpty(gameMission.DevName))            
                {
                    return string.Format("e{0}", UserData.Stats.CurrentMissionId);
                }
                else
                {
                    return gameMission.DevName;
                }
            }
            return UserData.Stats.CurrentMissionId.ToString();
        }
    }
}
