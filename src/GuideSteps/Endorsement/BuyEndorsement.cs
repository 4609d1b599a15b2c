using UnityEngine;

namespace GuideSteps.Endorsement
{
	/// <summary>
	/// The finger points at the new-endorsement button in the Endorsements tab (or at the tab
	/// button while the tab is not showing). Done once an endorsement has been bought.
	/// </summary>
	public class BuyEndorsement : TabCellStep<EndorsementGuide>
	{
		private int startOwned;

		public BuyEndorsement() : base(InvestmentTab.Endorsements, false)
		{
		}

		protected override void Begin()
		{
			startOwned = PrestigeItemManager.instance.GetOwnedPrestigeItems().Count;
		}

		protected override bool IsDone()
		{
			return PrestigeItemManager.instance.GetOwnedPrestigeItems().Count > startOwned;
		}

		protected override GameObject FindCellButton()
		{
			BuyEndorsementCell[] cells = Object.FindObjectsOfType<BuyEndorsementCell>();
			for (int i = 0; i < cells.Length; i++) {
				if (cells[i].gameObject.activeInHierarchy) {
					return cells[i].buyButton.gameObject;
				}
			}
			return null;
		}
	}
}
