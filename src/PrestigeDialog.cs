/*
 * Fills the retire confirmation from GameManager's gainable currency and its breakdown. If the
 * first active task's level is below the required minimum, it instead shows only a warning with
 * accept disabled. The dialog registers itself with GuideManager under "PrestigeDialog". Declining
 * removes that key, clears the join-event flag and destroys the dialog, while accepting hands off
 * to the controller.
 */
using System.Collections.Generic;
using BreakInfinity;
using UnityEngine;
using UnityEngine.UI;

public class PrestigeDialog : MonoBehaviour
{

    public Text playerNameLabel;
    public GameController controller;
    public Text messageLabel;
    public Text warningLabel;
    public Button acceptButton;
    public Button cancelButton;

    public List<Text> prestigeBreakdownLabels;
    public List<Text> prestigeTotalLabels;
    public RectTransform breakdownContainer;

    List<string> prestigeBreakdownNames = new List<string>() { "Political Progress", "Elections Won", "Total" };

    public bool enforceMinimum = true;

    // Use this for initialization
    void Start()
    {
        playerNameLabel.text = Singleton<GameManager>.instance.GetFullCatName();

        Dictionary<string, double> breakdown;
        double currencyTotal = Singleton<GameManager>.instance.GainablePrestigeCurrency(out breakdown);
        string message = string.Empty;

        // Tap power is the level of activeTasks[0], so at least one active task must exist.
        int tapPower = Singleton<TaskManager>.instance.activeTasks[0].Level;
        double minTapPower = Singleton<BoostManager>.instance.GetConstantValue("prestige_political_power_minimum", 0);
        // A missing or non-positive configured constant falls back to 600.
        if (minTapPower <= 0)
        {
            minTapPower = 600;
        }

        if (!enforceMinimum || tapPower >= minTapPower)
        {
            message = "Earn Political Capital to spend on permanent Endorsements!";
            
            double politicalProgress = 0;
            double value = 0;
            // TryGetValue leaves value at 0 for a missing key, so absent parts add nothing.
            // Political progress is the sum of the "cash" and "vote" parts.
            breakdown.TryGetValue("cash", out value);
            politicalProgress += value;
            breakdown.TryGetValue("vote", out value);
            politicalProgress += value;

            // prestigeTotalLabels needs at least three entries: progress, elections and the
            // overall total.
            prestigeTotalLabels[0].text = Singleton<InventoryManager>.instance.FormatValueString(politicalProgress);
            breakdown.TryGetValue("election", out value);
            prestigeTotalLabels[1].text = Singleton<InventoryManager>.instance.FormatValueString(value);
            prestigeTotalLabels[2].text = Singleton<InventoryManager>.instance.FormatValueString(currencyTotal);

            for (int i = 0; i < prestigeBreakdownNames.Count; i++)
            {
                if (i < prestigeBreakdownLabels.Count)
                {
                    prestigeBreakdownLabels[i].text = prestigeBreakdownNames[i];
                }
            }

            acceptButton.interactable = true;
        }
        else
        {
            message = string.Format("Retire? You just started! Get your Tap Power to {0} first!", minTapPower);
            acceptButton.interactable = false;
            warningLabel.enabled = false;

            // Hides every sibling of the message label and raises the message's preferred height
            // to 160 so it fills the freed space. The message label's GameObject must carry a
            // LayoutElement.
            for (int i = 0; i < messageLabel.transform.parent.childCount; i++) {
                GameObject child = messageLabel.transform.parent.GetChild(i).gameObject;
                if (child != messageLabel.gameObject) {
                    child.SetActive(false);
                } else {
                    LayoutElement layoutElement = child.GetComponent<LayoutElement>();
                    layoutElement.preferredHeight = 160f;
                }
            }
        }

        messageLabel.text = message;
        Singleton<GuideManager>.instance.SetComponentForKey("PrestigeDialog", this, true);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void AcceptPressed()
    {
        if (controller)
        {
            controller.PrestigeAcceptClicked(this);
        }
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
    }

    public void DeclinePressed()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        Singleton<GuideManager>.instance.RemoveComponentForKey("PrestigeDialog");
        Singleton<GameController>.instance.joinEventDialog.isJoining = false;
        Destroy(gameObject);
    }

}
