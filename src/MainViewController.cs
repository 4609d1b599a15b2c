/*
 * Runs the main view. It binds the upgrade button to the first active task, rewrites coin and vote
 * totals every frame, and shows per-second rates and prestige currency. Start registers the
 * controller with the save and task managers and adds a GameManager prestige listener. Those
 * callbacks, not Update, refresh the upgrade label, rate labels and passive task table. Update
 * only refreshes the totals and whether the upgrade button can be pressed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class MainViewController : Singleton<MainViewController>, ISaveStateListener, ITaskManagerListener
{
	public TaskButton activeTaskButton;

	public Button upgradeButton;

	public Button prestigeButton;

	public PassiveTaskTableViewController passiveTaskTVC;

	public TextMeshProUGUI lblAmount;

	public TextMeshProUGUI lblVotes;

	public TaskManager taskManager;

	public TextMeshProUGUI lblCurrencyPerSec;

	public TextMeshProUGUI lblVotesPerSec;

	public TextMeshProUGUI lblPrestigeCurrency;

	private Task _nextTask;

	private void Start()
	{
		// At least one active task must exist. _nextTask starts as that task and is reassigned
		// only after a successful upgrade.
		activeTaskButton.task = taskManager.activeTasks[0];
		_nextTask = activeTaskButton.task;
		Singleton<SaveManager>.instance.AddListener(this);
		Singleton<TaskManager>.instance.AddListener(this);
		UpdateUpgradeButton();
		UpdateCurrencyPerSecondLabel();
		UpdatePrestigeCurrency();
		upgradeButton.onClick.AddListener(delegate
		{
			// The label is refreshed only when UpgradeTask reports success.
			if (activeTaskButton.task.UpgradeTask())
			{
				_nextTask = activeTaskButton.task;
				UpdateUpgradeButton();
			}
		});
		prestigeButton.onClick.AddListener(delegate
		{
			Singleton<GameManager>.instance.Prestige();
		});
		GameManager.ListenerDelegate prestigeListener = delegate
		{
			// Update is called directly so the totals and button state reflect the prestige reset
			// without waiting a frame.
			Update();
			UpdateUpgradeButton();
			UpdateCurrencyPerSecondLabel();
			passiveTaskTVC.TaskTableView.ReloadData();
			UpdatePrestigeCurrency();
		};
		Singleton<GameManager>.instance.prestigeListeners.Add(prestigeListener);
	}

	private void Update()
	{
		double coins = Singleton<InventoryManager>.instance.CurrentCoins();
		double votes = Singleton<InventoryManager>.instance.InventoryOfItem("votes");
		lblAmount.text = Singleton<InventoryManager>.instance.CurrentCoinString();
		lblVotes.text = Singleton<InventoryManager>.instance.FormatValueString(votes);
		if (_nextTask == null)
		{
			upgradeButton.interactable = false;
		}
		else
		{
			// The button is enabled once coins reach the next cost, so 150 coins against a cost of
			// 150 allows the upgrade.
			upgradeButton.interactable = coins >= _nextTask.GetNextCost();
		}
	}

	private void UpdateUpgradeButton()
	{
		Text upgradeLabel = upgradeButton.GetComponentInChildren<Text>();
		
		// Update Button States
		if (_nextTask == null)
		{
			upgradeLabel.text = "NO MORE UPGRADES";
		}
		else
		{
			upgradeLabel.text = "Upgrade to Lvl " + _nextTask.Level + " [" + _nextTask.GetNextCost() + "]";
		}
	}

	private void UpdateCurrencyPerSecondLabel()
	{
		double coinsPerSecond = Singleton<TaskManager>.instance.CurrencyPerSecond(true, true, "coin");
		lblCurrencyPerSec.text = "+" + Singleton<InventoryManager>.instance.FormatValueString(coinsPerSecond) + " coins / sec";
		double votesPerSecond = Singleton<TaskManager>.instance.CurrencyPerSecond(true, true, "votes");
		lblVotesPerSec.text = "+" + Singleton<InventoryManager>.instance.FormatValueString(votesPerSecond) + " votes / sec";
	}

	public void SaveStateUpdated(SaveState state)
	{
		passiveTaskTVC.TaskTableView.ReloadData();
		UpdateUpgradeButton();
	}

	public void PassiveTaskUpgraded(PassiveTask task)
	{
		UpdateCurrencyPerSecondLabel();
	}

	public void ActiveTaskUpgraded(ActiveTask task)
	{
	}

	public void CurrencyPerSecondUpdated()
	{
		UpdateCurrencyPerSecondLabel();
	}

	public void UpdatePrestigeCurrency()
	{
		double prestigeCurrency = Singleton<InventoryManager>.instance.InventoryOfItem("political_capital");
		// The value is shown as a raw double, not through FormatValueString.
		lblPrestigeCurrency.text = "Prestige Currency: " + prestigeCurrency;
	}
}
