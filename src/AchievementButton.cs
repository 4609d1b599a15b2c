/*
 * Every half second, counts the achievements that are achieved but not yet maxed. It shows that
 * count on a badge and hides the badge when the count is zero.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class AchievementButton : MonoBehaviour {

	public Image badge;
	public int unlockedAchievements = 0;

	// Use this for initialization
	void Start () {
		StartCoroutine(UpdateBadge());
	}
	
	IEnumerator UpdateBadge() {
		while(true) {
			UpdateUnlockedAchievements();
			badge.gameObject.SetActive(unlockedAchievements > 0);
			if(unlockedAchievements > 0) {
				badge.GetComponentInChildren<Text>().text = "" + unlockedAchievements;
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	void UpdateUnlockedAchievements() {
		unlockedAchievements = 0;
		for(int i = 0; i < Singleton<AchievementManager>.instance.achievements.Count; i++) {
			// Maxed achievements are skipped, so only rewards still waiting to be claimed are
			// counted.
			if(Singleton<AchievementManager>.instance.achievements[i].IsMaxed())
				continue;
			if(Singleton<AchievementManager>.instance.achievements[i].IsAchieved()) {
				unlockedAchievements++;
			}
		}
	}
	void Update () {
	
	}
}
