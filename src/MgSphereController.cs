/*
 * Drives the sphere's break and transition animations and holds the transform under which an
 * island is parented. Enabling the object stops every animation and hides the break effects, so
 * playBreak and playTransition start from that reset state.
 */
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public class MgSphereController : UnityEngine.MonoBehaviour
{
   public UnityEngine.MeshRenderer sphereRenderer
   {
      get
      {
         return _sphereRenderer;
      }
   }

   private void OnEnable()
   {
      _transitionIntoAbilityAnimation.Stop();
      foreach (var animation in _breakAnimations)
      {
         animation.Stop();
      }

      foreach (var ef in _breakEffects)
      {
         ef.SetActive(false);
      }
   }
   
   public void playBreak()
   {
      foreach (var animation in _breakAnimations)
      {
         animation.Play();
      }
      foreach (var ef in _breakEffects)
      {
         ef.SetActive(true);
      }
   }

   public void playTransition()
   {
      _transitionIntoAbilityAnimation.Play();
   }

   public void parentObject(UnityEngine.GameObject island)
   {
      if (island == null)
      {
         return;
      }
      // A null island is ignored; otherwise the island's transform is re-parented under
      // _islandParent.
      island.transform.parent = _islandParent;
   }

   [UnityEngine.SerializeField] private UnityEngine.Animation _transitionIntoAbilityAnimation;
   [UnityEngine.SerializeField] private List<UnityEngine.Animation> _breakAnimations;
   /// <summary>
   /// Activated by playBreak and deactivated again by OnEnable.
   /// </summary>
   [UnityEngine.SerializeField] private List<UnityEngine.GameObject> _breakEffects;
   [UnityEngine.SerializeField] private UnityEngine.MeshRenderer _sphereRenderer;
   [UnityEngine.SerializeField] private UnityEngine.Transform _islandParent;
}
