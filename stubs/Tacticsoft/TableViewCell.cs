// Stand-in for Tacticsoft's TableViewCell: a row of a table view; cells with the same reuse
// identifier (by default the cell's class name) can be handed out again for other rows.
using UnityEngine;

namespace Tacticsoft
{
	public class TableViewCell : MonoBehaviour
	{
		public virtual string reuseIdentifier
		{
			get { return GetType().Name; }
		}
	}
}
