/*
 * Debug keys. S activates the whole creature card hierarchy. H deactivates it and then reactivates
 * each object in notToHide, so the listed objects stay visible even if they sit under the card.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitPreviewEditor_Debug : MonoBehaviour
{
    public GameObject creatureCard;
    public List<GameObject> notToHide = new List<GameObject>();

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.S))
        {
            creatureCard.SetActiveRecursively(true);
        }

        if (Input.GetKeyUp(KeyCode.H))
        {
            creatureCard.SetActiveRecursively(false);

            foreach (var go in notToHide)
            {
                go.gameObject.SetActiveRecursively(true);
            }
        }
    }
}
