/*
 * A UITextList subtype that declares no members of its own.
 */
using UnityEngine;

using EtherGUI;
using Common.Logger;

public class UILogWindow : UITextList
{
}
