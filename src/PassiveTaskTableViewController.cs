using System.Collections.Generic;
using UnityEngine;
using Tacticsoft;

/// <summary>
/// Feeds TaskTableView one InvestmentCell per passive task, in TaskManager order.
/// </summary>
public class PassiveTaskTableViewController : MonoBehaviour, ITableViewDataSource
{
	public TableView TaskTableView;
	public InvestmentCell cellPrefab;
	// The staff scenes the cells show, made once per task and shared by the cells, as in the Staff tab's table.
	private Dictionary<string, InvestmentScene> sceneCache = new Dictionary<string, InvestmentScene>();

	void Start()
	{
		TaskTableView.dataSource = this;
	}

	public int GetNumberOfRowsForTableView(TableView tableView)
	{
		return Singleton<TaskManager>.instance.passiveTasks.Count;
	}

	public float GetHeightForRowInTableView(TableView tableView, int row)
	{
		return (cellPrefab.transform as RectTransform).rect.height;
	}

	public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
	{
		InvestmentCell cell = tableView.GetReusableCell(cellPrefab.reuseIdentifier) as InvestmentCell;
		if (cell == null) {
			cell = Instantiate(cellPrefab);
			cell.gameObject.SetActive(true);
			cell.sceneCache = sceneCache;
		}
		cell.SetTask(Singleton<TaskManager>.instance.passiveTasks[row]);
		return cell;
	}
}
