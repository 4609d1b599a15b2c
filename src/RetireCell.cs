/*
 * Table cell that re-checks every half second whether the first active task's level has reached
 * the retirement threshold. It switches its texts and button between unlocked and locked to match.
 * Pressing the button asks GameController for the prestige prompt.
 */
using UnityEngine;
using UnityEngine.UI;

public class RetireCell : Tacticsoft.TableViewCell {

	public Button retireButton;
	public Text actionText;
	public Text descriptionText;

	private float elapsed = 0;

	void Start () {
		UpdateUI();
	}

	void Update () {

		elapsed += Time.deltaTime;
		if(elapsed >= 0.5f) {
			elapsed = 0;
			UpdateUI();
		}
	}

	void UpdateUI() {
		var limit = Singleton<BoostManager>.instance.GetConstantValue("prestige_political_power_minimum");

		// A threshold constant of zero or less falls back to 600.
		if (limit <= 0)
			limit = 600;

		var tapTask = Singleton<TaskManager>.instance.activeTasks[0];
		
		var level = tapTask.Level;

		if (level >= limit)
		{
			actionText.text = "RETIRE";
			descriptionText.text = "Start fresh and progress faster!";
			retireButton.interactable = true;
		}
		else
		{
			actionText.text = "RETIREMENT LOCKED";
			descriptionText.text = string.Format("Reach Lvl {0} Tap Power to unlock", limit);
			retireButton.interactable = false;
		}
	}

	public void RetireButtonPressed()
	{
		Singleton<GameController>.instance.ShowPrestigePrompt(true);
	}
}
