// The SDK stand-ins as the game's own widgets use them (GoKit tweens, Tacticsoft tables).
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;
using Xunit;

public class SdkTests
{
	[Fact]
	public void StartButtonTweensTheCandidatePickerCurtainAway()
	{
		using (GameBoot game = new GameBoot())
		{
			SelectCatWidget picker = GameController.instance.selectCatWidget;
			Assert.True(picker.gameObject.activeSelf, "a new game opens the candidate picker");
			RectTransform curtain = picker.background.rectTransform;
			float height = curtain.rect.height;

			game.Run("call SelectCatWidget.StartClicked");
			game.Wait(0.6);
			Assert.InRange(curtain.localPosition.y, 0.4f * height, 0.6f * height);
			Assert.True(picker.blocker.enabled);

			game.Wait(0.7);
			Assert.False(picker.gameObject.activeSelf);
			Assert.False(picker.blocker.enabled);
			Assert.Equal(0f, curtain.localPosition.y);
		}
	}

	[Fact]
	public void StaffTabFillsTheTableWithOneCellPerStaffMember()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call BottomMenu.TabClicked Staff");
			TableView table = GameController.instance.bottomMenu.tableController.tableView;
			List<string> names = new List<string>();
			for (int row = 0; table.GetCellAtRow(row) != null; row++)
				names.Add(((InvestmentCell)table.GetCellAtRow(row)).investmentNameLabel.text);
			Assert.Equal(new[] { "INTERN", "PHONE BANKER", "CANVASSER", "TREASURER", "SPEECHWRITER", "POLLSTER" }, names);
		}
	}
}
