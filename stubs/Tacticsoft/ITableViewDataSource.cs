// Stand-in for Tacticsoft's ITableViewDataSource: what a table view asks its owner for - the row
// count, each row's height and the cell that shows a row.
namespace Tacticsoft
{
	public interface ITableViewDataSource
	{
		int GetNumberOfRowsForTableView(TableView tableView);

		float GetHeightForRowInTableView(TableView tableView, int row);

		TableViewCell GetCellForRowInTableView(TableView tableView, int row);
	}
}
