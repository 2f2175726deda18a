/*
 * MonoBehaviour holding editable texts for a gift post, including a caption containing an
 * {*actor*} placeholder.
 */
using UnityEngine;

public class GiftDetails : MonoBehaviour {
    public string brief = "Awesome Gift";
    public string message = "Claim your free gift";
    public string linkText = "Claim your gift";
    public string caption = "{*actor*} just sent you a gift";
    public string prompt = "";
}
