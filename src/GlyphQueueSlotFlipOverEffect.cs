/*
 * Plays a flip animation over a glyph queue slot. It moves to the slot's position and picks a
 * material from the slot's race. It then hides the slot while its own renderer plays GLYPH_FLIP,
 * and shows the slot again afterwards.
 */
using System.Collections;

using Veltelix.BattleLogic;

using UnityEngine;



public class GlyphQueueSlotFlipOverEffect: UIForm
{
    static UIForm.Event EVT_GLYPH_FLIP = Event.get("GLYPH_FLIP");



    [SerializeField]
    MeshRenderer _renderer;
    
    [SerializeField]
    Material _vitalMaterial;

    [SerializeField]
    Material _kinetMaterial;

    [SerializeField]
    Material _chaotMaterial;

    [SerializeField]
    Material _emptyMaterial;


    IEnumerator _playCoroutine(GlyphQueueSlot slot)
    {
        _renderer.gameObject.SetActive(true);
        slot.gameObject.SetActive(false);
        // The value returned by playAnimation is used as the wait in seconds, so the slot
        // reappears when the flip ends.
        yield return new WaitForSeconds(playAnimation(EVT_GLYPH_FLIP, true, true));
        slot.gameObject.SetActive(true);
        _renderer.gameObject.SetActive(false);
    }



    public void play(GlyphQueueSlot slot)
    {
        transform.position = slot.transform.position;
        // Any race outside these four cases keeps whatever material the renderer already had.
        switch (slot.race) {
            case UnitRace.Chaot: _renderer.sharedMaterial = _chaotMaterial; break;
            case UnitRace.Kinet: _renderer.sharedMaterial = _kinetMaterial; break;
            case UnitRace.Vital: _renderer.sharedMaterial = _vitalMaterial; break;
            case UnitRace.NoRace: _renderer.sharedMaterial = _emptyMaterial; break; 
        }
        StartCoroutine(_playCoroutine(slot));
    }



    protected override void onEnable()
    {
        // Keeps the renderer hidden except during a flip.
        _renderer.gameObject.SetActive(false);
    }



    protected override void onInitEvents()
    {
        registerEvent(EVT_GLYPH_FLIP);
    }
}
