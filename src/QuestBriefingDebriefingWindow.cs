/*
 * Concrete quest information window; it adds nothing to its abstract base.
 */
using UnityEngine;

using Common;
using Ether;
using Logic;

public class QuestBriefingDebriefingWindow : QuestInformationWindowBase
{
}
