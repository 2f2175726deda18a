/*
 * Picks the intro key for the current mission's boss and poses a root object from the camera
 * animation by making sure it carries the intro clip and an IntroAnimator.
 */
using UnityEngine;

public static class IntroController
{
   private static readonly string ANIM_DEFAULT_KEY = "default";
   
   public static string getCurrentAnimKeyOrDefault()
   {
      string currKey = BossData.Get(UserData.CurrentMission.bossId).IntroAnimationName;
      // Boss intro names that are not table keys fall back to "default".
      return IntroBossTable.Instance.IsKeyExist(currKey) ? currKey : ANIM_DEFAULT_KEY;
   }

   public static void sampleDebriefingState(GameObject root)
   {
      // Clip can be null if the key has no clip assigned; fall back to the default intro clip.
      var clip=IntroBossTable.Instance.GetClipByKey(getCurrentAnimKeyOrDefault());
      if (clip == null)
      {
         clip = IntroBossTable.Instance.GetClipByKey(ANIM_DEFAULT_KEY);
      }
      if (clip == null)
      {
         return;
      }

      var anim = root.animation;
      if (anim == null)
      {
         anim = root.AddComponent<Animation>();
      }
      anim.playAutomatically = false;
      anim.Stop();

      // The clip is added under its own name only once, so repeated calls reuse the existing
      // entry.
      if (anim.GetClip(clip.name) == null)
      {
         anim.AddClip(clip, clip.name);
      }
      anim.clip = anim.GetClip(clip.name);
      
      var introAnim = root.GetComponent<IntroAnimator>();
      if (introAnim == null)
      {
         introAnim = root.AddComponent<IntroAnimator>();
      }
      introAnim.islandCameraHolder = root;
      introAnim.SampleCameraAnimation(1.0f);
   } 
}
