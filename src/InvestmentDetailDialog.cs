/*
 * Shows one investment's name, description, progress toward its next threshold reward, a scaled
 * preview scene and a table of up to four tiers. SetTask stores the task and takes every sixth
 * threshold as a tier. It records the first tier the task's level has not yet reached, then calls
 * RefreshUI for the header and scene. The tier table reads the stored tier list and next tier
 * through the ITableViewDataSource methods when it reloads one frame later. The back button is
 * subscribed on enable and removed in CloseDialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using Opencoding.Console;

public class InvestmentDetailDialog : MonoBehaviour, ITableViewDataSource {
	private PassiveTask task; 

	public enum InvestmentTier {
		Bronze = 0,
		Silver = 1,
		Gold = 2,
		Diamond = 3,
		Total = 4
	}

	/// <summary>
	/// Total means every tier found is already reached; SetTask resets it to this before scanning.
	/// </summary>
	private InvestmentTier nextTier = InvestmentTier.Total;
	
	public Text investmentName;
	public Text investmentDetails;
	public Image progressBar; 
	public Text progressLabel;
	public Text goalLabel;
	public Text nextGoalRewardLabel;
	public TierThresholdCell tierCellPrefab;  
	public TableView tierTableView; 
	public RectTransform sceneContainer;
	private InvestmentScene activeScene;

	private List<ThresholdMultiplier> specialTierThresholds = new List<ThresholdMultiplier>();
	public ThresholdMultiplier nextTierThreshold;

	/// <summary>
	/// Tier thresholds sit at indices 5, 11, 17 and 23 of the task's threshold list.
	/// </summary>
	private int specialInterval = 6; 

	// Use this for initialization
	void Start () {
		tierTableView.dataSource = this;
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnEnable() {
		GameController.instance.OnBackButtonPressed += BackButtonPressed;
	}

	public void BackButtonPressed() {
		CloseDialog();
	}

	public void SetTask(PassiveTask value) {
		task = value;
		specialTierThresholds.Clear();
		nextTier = InvestmentTier.Total;
		nextTierThreshold = null; 
		
		int tierIndex = 0; 
		// A task with fewer than 24 thresholds yields fewer than four tiers, and the table asks for
		// only the tiers found.
		for (int thresholdIndex = specialInterval - 1; thresholdIndex < task.thresholds.Count; thresholdIndex += specialInterval) {
			ThresholdMultiplier tierThreshold = task.thresholds[thresholdIndex];
			specialTierThresholds.Add(tierThreshold);
			
			// Only the first unreached tier is kept. Example: if index 5 has threshold 100 and
			// index 11 has 1000, a level of 500 makes Silver the next tier.
			if (nextTierThreshold == null && task.Level < tierThreshold.threshold) {
				nextTierThreshold = tierThreshold;
				nextTier = (InvestmentTier) tierIndex; 
			}
			tierIndex++;
		}

		RefreshUI();

		// Unity cannot start a coroutine on an inactive object, so an inactive dialog skips the
		// reload.
		if (isActiveAndEnabled) {
			StartCoroutine(ReloadTableNextFrame());
		}
	}

	public IEnumerator ReloadTableNextFrame() { // coroutine??? wtf tacticsoft!! so dumb!!!!
		yield return null; 
		tierTableView.ReloadData();
	}

	public void CloseDialog() {
		GameController.instance.OnBackButtonPressed -= BackButtonPressed;
		
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
		
        gameObject.SetActive(false); 
	}
	
	public void RefreshUI() {
		investmentName.text = task.displayName;
		investmentDetails.text = task.description;
		ThresholdMultiplier nextTierReward = task.NextThresholdReward();
		// A null next reward is shown as maxed out, with a full bar and no next reward text.
		if (nextTierReward == null) {
			progressLabel.text = "Maxed Out!";
			goalLabel.text = "MAX"; 
			progressBar.rectTransform.anchorMax = new Vector2(1, 1);
            nextGoalRewardLabel.text = string.Empty; 
		} else {
			progressLabel.text = task.Level.ToString("N0");
			// The bar's right anchor is the fraction done, so 0.25 fills a quarter of its parent.
			progressBar.rectTransform.anchorMax = new Vector2(task.ProgressToNextCooldownThreshold(), 1); 
			goalLabel.text = nextTierReward.threshold.ToString("N0");
            nextGoalRewardLabel.text = "Next: " + nextTierReward.GainDescription();
		}

		// Any previous scene is destroyed before the task's scene is loaded, so only one is kept.
		if (activeScene != null) {
			Destroy(activeScene.gameObject);
			activeScene = null;
		}
		
		// task.image is used as a Resources path; if nothing loads there, no scene is shown.
		InvestmentScene scenePrefab = Resources.Load<InvestmentScene>(task.image);
		if (scenePrefab != null) {
            activeScene = Instantiate(scenePrefab); 
			activeScene.transform.SetParent(sceneContainer, false);
			// Fits the scene to 85% of the container width; a 400-wide container and a 680-wide
			// scene give a scale of 0.5.
			float scale = sceneContainer.rect.width * 0.85f / activeScene.rectTransform.rect.width;
			activeScene.rectTransform.localScale = Vector3.one * scale; 
			activeScene.rectTransform.localPosition = sceneContainer.rect.center; 
			// SetPopulation and SetOwned run before the scene's Start, so an owned scene is
			// colored and moving, while an unowned one is grayed and paused later by its own
			// Start.
			activeScene.SetPopulation(1);
            activeScene.SetOwned(task.Owned()); 
		}
	}

	/// <summary>
	/// The scene is destroyed when the dialog hides and is rebuilt by the next RefreshUI.
	/// </summary>
	void OnDisable() {
		if (activeScene != null) {
			Destroy(activeScene.gameObject);
			activeScene = null;
		}
	}

	#region ITableViewDataSource
	public int GetNumberOfRowsForTableView(TableView tableView) {
		// One row per tier found, at most four.
		return Mathf.Min(specialTierThresholds.Count, (int) InvestmentTier.Total);
	}

	public float GetHeightForRowInTableView(TableView tableView, int row) {
		// All rows share the prefab cell's height.
		RectTransform myTransform = tierCellPrefab.transform as RectTransform;
		return myTransform.rect.height;
	}

	public TableViewCell GetCellForRowInTableView(TableView tableView, int row) {
		TierThresholdCell tierCell = tableView.GetReusableCell(tierCellPrefab.reuseIdentifier) as TierThresholdCell;
		if (tierCell == null) {
			tierCell = Instantiate(tierCellPrefab);
		}
		if (task == null) {
			return tierCell;
		}

		ThresholdMultiplier threshold = specialTierThresholds[row]; 
		// Only the tiers below the next tier are reached; with Total, all four are reached.
		bool reached = row < (int) nextTier; 

		tierCell.SetTier((InvestmentTier) row);
		tierCell.SetReached(reached);

		// The Diamond row hides its bonus until it is reached.
		if (row >= (int) InvestmentTier.Diamond && !reached) {
			tierCell.bonusLabel.text = "???";
		} else {
			tierCell.bonusLabel.text = threshold.GainDescription();
		}
		
		if (row == (int) nextTier) {
			 // Example: a level of 500 toward a 1000 threshold fills the cell to 0.5.
			 float progress = (float) task.Level / nextTierThreshold.threshold;
			 tierCell.SetProgress(progress);  
		} else if (row < (int) nextTier) {
			tierCell.SetProgress(1); 
		} else {
			tierCell.SetProgress(0);
		} 
		
		return tierCell;
	}
	#endregion
}
