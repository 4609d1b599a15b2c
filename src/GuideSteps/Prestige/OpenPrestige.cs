using UnityEngine;

namespace GuideSteps.Prestige
{
	/// <summary>
	/// The finger points at the retire button at the top of the Endorsements tab (or at the tab
	/// button while the tab is not showing). Done once the retirement dialog is open.
	/// </summary>
	public class OpenPrestige : TabCellStep<PrestigeGuide>
	{
		public OpenPrestige() : base(InvestmentTab.Endorsements, false)
		{
		}

		protected override void Begin()
		{
		}

		protected override bool IsDone()
		{
			// The dialog registers itself while it is shown; a destroyed one compares equal to null.
			PrestigeDialog dialog = GuideManager.instance.ComponentForKey("PrestigeDialog") as PrestigeDialog;
			return dialog != null;
		}

		protected override GameObject FindCellButton()
		{
			RetireCell[] cells = Object.FindObjectsOfType<RetireCell>();
			for (int i = 0; i < cells.Length; i++) {
				if (cells[i].gameObject.activeInHierarchy) {
					return cells[i].retireButton.gameObject;
				}
			}
			return null;
		}
	}
}
