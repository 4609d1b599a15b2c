/*
 * Fills one leaderboard row with the rank and name, the player's cat wearing the equipment taken
 * from the entry's tags, and the score. The local player's own row gets a highlighted background,
 * and Update refreshes its score every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LiveEventPlayer : MonoBehaviour {
	public Cat cat;

	public Sprite youSprite;
	public Image backgroundImage;
	public Text nameText;
	public Text scoreText;

	public LiveEventEntry entryData;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (entryData != null && entryData.playerId == BackendManager.instance.playfabID) {
			scoreText.text = InventoryManager.instance.FormatValueString(entryData.score);
		}
	}

	public void SetEntryData(LiveEventEntry entryData, int rank) {
		this.entryData = entryData;
		cat.ResetAppearance();
		// Without tags, the cat keeps its reset look and the name text keeps whatever it showed
		// before.
		if (entryData.tags != null) {
            string name;
			if (entryData.tags.TryGetValue("name", out name)) {
				nameText.text = rank + ". " + name;
			} else {
				// Default to something or other
				nameText.text = rank + ". MysteryCat";
			}

			CustomizationManager.instance.UpdateCatDisplay(cat, CustomizationManager.instance.CreateEquipmentMapFromDict(entryData.tags));
		}

		scoreText.text = InventoryManager.instance.FormatValueString(entryData.score);
		backgroundImage.overrideSprite = entryData.playerId == BackendManager.instance.playfabID ? youSprite : null;
	}
}
