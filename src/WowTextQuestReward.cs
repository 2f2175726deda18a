/*
 * Extends WowText with two public BitmapMeshText fields, named message and ether.
 */
using UnityEngine;

public class WowTextQuestReward : WowText {

   public BitmapMeshText message = null;
   public BitmapMeshText ether = null;
}
