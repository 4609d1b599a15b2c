/*
 * Supplies the achievements table with one AchievementCell per entry in AchievementManager's list,
 * reusing cells when the table offers one. Start sets this as the data source and picks platform
 * icons for the social buttons, hiding them on other platforms. Update refreshes the gem count
 * each frame. The achievements and leaderboard buttons open the platform social UI, authenticating
 * first when needed. After a successful login, if the backend is logged in, it registers itself as
 * the backend delegate and links the game platform before showing the UI.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementList : MonoBehaviour, Tacticsoft.ITableViewDataSource, IBackendDelegate
{
	public Tacticsoft.TableView tableView;
	public AchievementCell achievementCellPrefab;
	public Button achievementsButton;
	public IconLabel achievementsLabel;
	public Button leaderboardsButton;
	public IconLabel leaderboardsLabel;
	public Text gemText;
	public Sprite gcSprite;
	public Sprite gpSprite;

	int Tacticsoft.ITableViewDataSource.GetNumberOfRowsForTableView (Tacticsoft.TableView tableView)
	{
		return Singleton<AchievementManager>.instance.achievements.Count;
	}

	float Tacticsoft.ITableViewDataSource.GetHeightForRowInTableView (Tacticsoft.TableView tableView, int row)
	{
		// Every row uses the prefab's height.
		return (achievementCellPrefab.transform as RectTransform).rect.height;
	}

	Tacticsoft.TableViewCell Tacticsoft.ITableViewDataSource.GetCellForRowInTableView (Tacticsoft.TableView tableView, int row)
	{
		// A reused cell may still show an earlier row; SetAchievement rebinds and resets it fully.
		var cell = tableView.GetReusableCell (achievementCellPrefab.reuseIdentifier) as AchievementCell;
		if (cell == null)
		{
			cell = Instantiate (achievementCellPrefab);
		}
		cell.SetAchievement(Singleton<AchievementManager>.instance.achievements[row]);
		return cell;
	}

	// Use this for initialization
	void Start ()
	{
		tableView.dataSource = this;
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			achievementsLabel.SetIcon(gcSprite, false);
			leaderboardsLabel.SetIcon(gcSprite, false);
		} else if (Application.platform == RuntimePlatform.Android) {
			achievementsLabel.SetIcon(gpSprite, false);
			leaderboardsLabel.SetIcon(gpSprite, false);
		} else {
			achievementsButton.gameObject.SetActive (false);
			leaderboardsButton.gameObject.SetActive (false);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		gemText.text = Singleton<InventoryManager>.instance.FormatValueString (Singleton<InventoryManager>.instance.InventoryOfItem ("gem"));
	}
	
	public void Reset() {
		// Scrolls the list back to the top.
		tableView.scrollY = 0;
	}

	public void CloseButtonClicked ()
	{
		Singleton<GameController>.instance.CloseAchievementsList();
	}

	public void AchievementButtonClicked ()
	{
		if (Social.localUser.authenticated) {
			Social.ShowAchievementsUI ();
		} else {
			// If authentication fails, the callback does nothing and no UI opens.
			Social.localUser.Authenticate(result => {
				if (result)
				{
					if (Singleton<BackendManager>.instance.loggedIn)
					{
						// The delegate is set before linking so the link's callbacks reach this
						// list.
						Singleton<BackendManager>.instance.backendDelegate = this;
						Singleton<BackendManager>.instance.LinkGamePlatform(null);
					}
					Social.ShowAchievementsUI ();
				}
			});
		}
	}

	public void LeaderboardButtonClicked ()
	{
		if (Social.localUser.authenticated) {
			Social.ShowLeaderboardUI();
		} else
		{
			Social.localUser.Authenticate(result =>
			{
				if (result)
				{
					if (Singleton<BackendManager>.instance.loggedIn)
					{
						Singleton<BackendManager>.instance.backendDelegate = this;
						Singleton<BackendManager>.instance.LinkGamePlatform(null);
					}
					Social.ShowLeaderboardUI();
				}
			});
		}
	}

	public void GameBelowMinVersion ()
	{
	}

	public void GameBelowNewestVersion (BackendManager.BackendCallback<bool> callback)
	{
	}

	public void GameLinkedToDifferentPlatformId (BackendManager.BackendCallback<bool> callback)
	{
	}

	public void AskForGamePlatformLogin (BackendManager.BackendCallback<bool> callback)
	{
	}

	public void ResetGame ()
	{
	}

}
