/*
 * Carries the GameEpisode given to its constructor, in a public field that any holder may
 * reassign.
 */
using Logic;

namespace Ether.Events
{
    /// <summary>
    /// An episode was completed.
    /// </summary>
    public class EpisodeCompliteEventData : EventObjectBase
    {
        public GameEpisode gameEpisode;

        public EpisodeCompliteEventData(GameEpisode gameEpisode)
        {
            this.gameEpisode = gameEpisode;
        }
    }
}
