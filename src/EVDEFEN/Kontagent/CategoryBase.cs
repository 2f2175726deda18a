using System.Collections.Generic;
using UnityEngine;

namespace EVDEFEN.Kontagent
{
    /// <summary>
    /// Base for categories whose group name carries an episode and mission suffix, such as
    /// "Episode003" and "Mission012".
    /// </summary>
    public abstract class CategoryBase
    {
        // Статичный флаг, позволяющий запретить все отправки
        // Например, его можно использовать при выключении аналитики флагом конфига
        public static bool SendEnabled = true;

        // Константы, задающие диапазоны, которые должны входить суффикс в каждой группе
        private const int MinEpisode = 1;
        private const int MaxEpisode = 20;
        private const int MinMission = 1;
        private const int MaxMission = 20;

        // Группа событий, обязана переопределяться в наследниках
        protected abstract string Category { get; }

        // Эпизод, он устанавливается в каждом сообщении как суффикс в названии группы
        public static int Episode { get { return UserData.CurrentMission.episodeIndex + 1; } }

        // Номер миссии, он устанавливается в каждом сообщении как суффикс в названии группы
        public static int MissionNumberInCurrentEpisode { get { return UserData.CurrentMission.mainMissionIndex + 1; } }

        // Метод, формирующий суффикс группы по значению
        // В случае некорректного эпизода, или невсоздаваемого входного значения, в лог будет записано Unknown
        private static string EpisodeToString(int episode)
        {
            // Values outside 1..20 become "Unknown" instead of a numbered suffix.
            if (episode >= MinEpisode && episode <= MaxEpisode)
            {
                // Pads to three digits: 7 becomes "Episode007".
                return string.Format("Episode{0:D3}", episode);
            }
            return "Unknown";
        }

        // Метод, формирующий суффикс группы по значению
        // В случае некорректной миссии, или невсоздаваемого входного значения, в лог будет записано Unknown
        private static string MissionToString(int mission)
        {
            if (mission >= MinMission && mission <= MaxMission)
            {
                return string.Format("Mission{0:D3}", mission);
            }
            return "Unknown";
        }

        // Метод, позволяющий отправлять сообщения без доп. данных
        protected void SendEvent(string eventName, int value, byte level = 0)
        {
            // Passing -1 for both makes the send use the current mission's episode and number.
            SendEvent(eventName, null, value, level, -1, -1);
        }
        
        // Метод, позволяющий отправлять сообщения с доп. данными (максимум 20 значений)
        protected void SendEvent(string eventName, Dictionary<string, string> data, int value = 0, byte level = 0, int episode = -1, int mission = -1)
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

            // If either one is -1, both are replaced together, so a caller cannot override only
            // one of them.
            if (episode == -1 || mission == -1)
            {
                episode = Episode;
                mission = MissionNumberInCurrentEpisode;
            }
            
            if (data == null)
            {
                // Each branch calls a different overload, one with no data dictionary and one with
                // it.
                global::Kontagent.SendEvent(Category, EpisodeToString(episode), MissionToString(mission), eventName, value, level);
            }
            else
            {
                global::Kontagent.SendEvent(Category, EpisodeToString(episode), MissionToString(mission), eventName, data, value, level);
            }
        }
    }
}
