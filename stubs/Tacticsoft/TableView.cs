// Stand-in for Tacticsoft's TableView: a vertical list of cells from a data source. ReloadData asks
// the data source for the row count, each row's height and a cell for every row, and keeps the cells
// as its children, stacked from the top (a cell the data source hides stays hidden in its row); cells
// of the previous load wait, inactive, to be handed out again, active, by GetReusableCell. Setting the
// data source reloads on the table's next frame. The scroll offset is kept between 0 and the content
// height less the table's own height.
using System.Collections.Generic;
using UnityEngine;

namespace Tacticsoft
{
	public class TableView : MonoBehaviour
	{
		ITableViewDataSource m_dataSource;
		bool m_requiresReload;
		readonly List<TableViewCell> m_rows = new List<TableViewCell>();
		readonly List<TableViewCell> m_reusableCells = new List<TableViewCell>();
		float m_contentHeight;
		float m_scrollY;

		public ITableViewDataSource dataSource
		{
			get { return m_dataSource; }
			set
			{
				m_dataSource = value;
				m_requiresReload = true;
			}
		}

		public void ReloadData()
		{
			m_requiresReload = false;
			foreach (TableViewCell cell in m_rows)
			{
				if (cell != null && !m_reusableCells.Contains(cell))
				{
					cell.gameObject.SetActive(false);
					m_reusableCells.Add(cell);
				}
			}
			m_rows.Clear();
			m_contentHeight = 0f;
			if (m_dataSource == null)
				return;

			int rowCount = m_dataSource.GetNumberOfRowsForTableView(this);
			for (int row = 0; row < rowCount; row++)
			{
				float height = m_dataSource.GetHeightForRowInTableView(this, row);
				TableViewCell cell = m_dataSource.GetCellForRowInTableView(this, row);
				m_rows.Add(cell);
				if (cell != null)
				{
					m_reusableCells.Remove(cell);
					cell.transform.SetParent(transform, false);
					RectTransform cellRect = cell.transform as RectTransform;
					if (cellRect != null)
						cellRect.anchoredPosition = new Vector2(cellRect.anchoredPosition.x, -m_contentHeight);
				}
				m_contentHeight += height;
			}
			scrollY = m_scrollY;
		}

		// An unused cell with that reuse identifier, or null when there is none; it is handed out active, as the row
		// the data source fills it for.
		public TableViewCell GetReusableCell(string reuseIdentifier)
		{
			for (int i = 0; i < m_reusableCells.Count; i++)
			{
				TableViewCell cell = m_reusableCells[i];
				if (cell == null)
				{
					m_reusableCells.RemoveAt(i--);
					continue;
				}
				if (cell.reuseIdentifier == reuseIdentifier)
				{
					m_reusableCells.RemoveAt(i);
					cell.gameObject.SetActive(true);
					return cell;
				}
			}
			return null;
		}

		public TableViewCell GetCellAtRow(int row)
		{
			if (row < 0 || row >= m_rows.Count)
				return null;
			return m_rows[row];
		}

		public float scrollableHeight
		{
			get
			{
				RectTransform rect = transform as RectTransform;
				float viewHeight = rect != null ? rect.rect.height : 0f;
				return Mathf.Max(0f, m_contentHeight - viewHeight);
			}
		}

		public float scrollY
		{
			get { return m_scrollY; }
			set { m_scrollY = Mathf.Clamp(value, 0f, scrollableHeight); }
		}

		void Update()
		{
			if (m_requiresReload)
				ReloadData();
		}
	}
}
