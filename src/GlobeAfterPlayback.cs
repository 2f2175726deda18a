/*
 * Holds a globe's child animations idle until Play, then watches them finish. Awake takes child 0
 * as the sky and child 1 as the sphere, hides the sphere, turns off shadow casting and autoplay,
 * and keeps one played flag per Animation. Play shows the sphere and starts all animations; Update
 * then counts each stopped animation once and, when none remain, removes this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobeAfterPlayback : MonoBehaviour {

    GameObject sphere = null;
    GameObject sky = null;
    Animation[] anims = null;
    Renderer[] renders = null;
    int count = 0;
    List<bool> wasPlayed = new List<bool>();
    bool playRightNow = false;

    void Awake()
    {
        sky = transform.GetChild(0).gameObject;
        sphere = transform.GetChild(1).gameObject;
        sphere.SetActive(false);

        anims = GetComponentsInChildren<Animation>(true);
        renders = GetComponentsInChildren<Renderer>(true);
        foreach (var item in renders)
            item.castShadows = false;

        foreach (var item in anims)
        {
            item.playAutomatically = false;
            wasPlayed.Add(false);
        }

        count = anims.Length;
    }

    void Update()
    {
        if (playRightNow)
        {
            if (count > 0)
            {
                for (int i = 0; i < anims.Length; i++)
                {
                    if (!anims[i].isPlaying && !wasPlayed[i])
                    {
                        wasPlayed[i] = true;
                        count--;
                    }
                }
            }
            else
            {
                // Destroys only this component; the GameObject and its children stay.
                GameObject.Destroy(this);
            }
        }
    }

    public void Play()
    {
        sphere.SetActive(true);

        foreach (var item in anims)
        {
            item.Play();
        }

        playRightNow = true;
    }

    public void SetLastFrame()
    {
    }

    public void SkyAppear(float time)
    {
    }
}
