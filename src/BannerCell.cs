using UnityEngine.UI;

/// <summary>
/// Table row that heads a section ("Owned Endorsements", "Super Powers", "Packages");
/// HybridTableviewController writes the title.
/// </summary>
public class BannerCell : Tacticsoft.TableViewCell
{
	public Text titleText;
}
