using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps
{
	/// <summary>
	/// The finger points at (or taps) a button in a cell of a tab's table, or at the tab button
	/// while the tab is not showing, and follows it as the table is opened, closed or rebuilt.
	/// Done once the player has done what the step asks. TGuide is the guide the step belongs to.
	/// </summary>
	public abstract class TabCellStep<TGuide> : GuideStep where TGuide : GuidedGameplay<TGuide>
	{
		private readonly InvestmentTab tab;
		private readonly bool tap;
		private GameObject target;

		protected TabCellStep(InvestmentTab tab, bool tap)
		{
			this.tab = tab;
			this.tap = tap;
		}

		public override bool Construct()
		{
			Begin();
			target = null;
			PointAtTarget();
			Singleton<TGuide>.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (!IsDone()) {
				// The table may have been closed or rebuilt since the last check.
				PointAtTarget();
				return false;
			}
			Singleton<TGuide>.instance.ShowNextStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveFinger();
			target = null;
			return true;
		}

		/// <summary>
		/// Takes what the step counts from when it starts.
		/// </summary>
		protected abstract void Begin();

		/// <summary>
		/// Whether the player has done what the step asks.
		/// </summary>
		protected abstract bool IsDone();

		/// <summary>
		/// The button in the showing tab's table, or null while no shown cell has it.
		/// </summary>
		protected abstract GameObject FindCellButton();

		private void PointAtTarget()
		{
			GameObject newTarget = FindTarget();
			if (newTarget == target) {
				return;
			}
			target = newTarget;
			GuideFinger finger = GuideManager.instance.AddFinger(target, new Vector3(0, -30, 0), Vector3.zero);
			if (tap) {
				finger.ShouldTap = true;
			} else {
				finger.ShouldPoint = true;
			}
		}

		private GameObject FindTarget()
		{
			BottomMenu menu = GameController.instance.bottomMenu;
			if (menu.IsMenuOpen() && menu.tableController.currentTab == tab) {
				GameObject button = FindCellButton();
				if (button != null) {
					return button;
				}
			}
			return menu.ButtonForTab(tab).gameObject;
		}
	}
}
