/// <summary>
/// Told by TaskManager when rates change or a task is upgraded (TaskManager.AddListener).
/// </summary>
public interface ITaskManagerListener
{
	void CurrencyPerSecondUpdated();

	void PassiveTaskUpgraded(PassiveTask task);

	void ActiveTaskUpgraded(ActiveTask task);
}
