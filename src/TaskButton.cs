using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button that performs its task when tapped and pays the task's value in the task's currency.
/// Its label shows the task name and level.
/// </summary>
public class TaskButton : MonoBehaviour
{
	public Task task;
	public Button button;
	public Text label;

	void Update()
	{
		if (task == null) {
			return;
		}
		label.text = task.displayName + " Lvl " + task.Level;
	}

	public void TaskButtonClicked()
	{
		if (task == null) {
			return;
		}
		double value = task.PerformTask();
		Singleton<InventoryManager>.instance.ChangeInventory(task.baseValueCurrency, value);
	}
}
