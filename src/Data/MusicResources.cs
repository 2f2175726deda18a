/*
 * Asset holding the metagame and arena sounds, each split into music and ambient.
 */
using UnityEngine;



namespace Data
{
public class MusicResources : ScriptableObject
{
	[SerializeField]
	public Audio.Sound metagameMusic;
    [SerializeField]
    public Audio.Sound metagameAmbient;
    [SerializeField]
    public Audio.Sound arenaMusic;
    [SerializeField]
    public Audio.Sound arenaAmbient;
}

}
