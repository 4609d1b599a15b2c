/*
 * Holds a button, bonus text, icon and display name; its Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageSupporterBubble : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }

    public Button button;

    public Text bonusText;

    public Image messageIcon;

    public string displayName;
}
