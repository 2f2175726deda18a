/*
 * Decides whether a mission of a normal episode lies between two main missions, inclusive, by
 * comparing (episode index, main-mission index) pairs in order: episode first, then main-mission
 * index within the same episode. A side mission is placed by the nearest main mission before it in
 * its episode.
 */
using System;
using UnityEngine;
using SharedTypes;

public static class GameMissionExtension
{
    public static bool inRange(this GameMission currMission, int minMissionId, int maxMissionId)
    {
        if (currMission == null)
        {
            return false;
        }

        if (currMission.episode.type != GameEpisode.Type.Normal)
        {
            return false;
        }

        int episodeIndex = currMission.episodeIndex;
        // A non-main mission walks back to the preceding main mission and takes its position. If
        // no main mission precedes it, the result is false. The episode index was read earlier,
        // from the starting mission.
        while (currMission != null && ! currMission.isMainMission)
        {
            currMission = currMission.previousMissionInEpisode;
        }
        if (currMission == null)
        {
            return false;
        }
        int mainIndex = currMission.mainMissionIndex;

        //get the game missions given the mission ids
        GameMission minMission = GameMission.Get(minMissionId);
        GameMission maxMission = GameMission.Get(maxMissionId);
        if (minMission == null || maxMission == null)
        {
            return false;
        }
        // Both bounds must be main missions, because only main missions carry a mainMissionIndex
        // to compare against.
        if (!minMission.isMainMission || !maxMission.isMainMission)
        {
            return false;
        }

        int minEpisodeIndex = minMission.episodeIndex;
        int minMainMissionIndex = minMission.mainMissionIndex;
        int maxEpisodeIndex = maxMission.episodeIndex;
        int maxMainMissionIndex = maxMission.mainMissionIndex;
        // Example: the minimum is at episode 1, main 3, and the maximum is at episode 2, main 1.
        // Episode 2, main 0 passes every check. Episode 1, main 2 fails at the equal-episode
        // minimum check because 3 > 2.
        if (minEpisodeIndex > episodeIndex)
        {
            return false;
        }
        if (maxEpisodeIndex < episodeIndex)
        {
            return false;
        }
        if (minEpisodeIndex == episodeIndex && 
            minMainMissionIndex > mainIndex)
        {
            return false;
        }
        if (maxEpisodeIndex == episodeIndex && 
            maxMainMissionIndex < mainIndex)
        {
            return false;
        }
        return true;
    }
}
