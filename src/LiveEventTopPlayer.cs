/*
 * Fills one top-of-leaderboard slot like a regular row, but with a rank badge in place of a
 * numeric prefix. It highlights the local player's own entry and refreshes its score every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventTopPlayer : MonoBehaviour {
	public Cat cat;
	public List<Sprite> rankSprites;
	public Image rankImage;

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
        // Without tags, the cat keeps its reset look and the name is left as it was.
        if (entryData.tags != null) {
            string name;
            if (entryData.tags.TryGetValue("name", out name)) {
                nameText.text = name;
            } else {
                // Default to something or other
                nameText.text = "MysteryCat";
            }

            CustomizationManager.instance.UpdateCatDisplay(cat, CustomizationManager.instance.CreateEquipmentMapFromDict(entryData.tags));
        }

        // rank starts at 1 and picks its badge from rankSprites, so there must be a sprite for
        // every rank shown. Example: rank 1 uses the first sprite.
        rankImage.sprite = rankSprites[rank - 1];
		scoreText.text = InventoryManager.instance.FormatValueString(entryData.score);
		backgroundImage.overrideSprite = entryData.playerId == BackendManager.instance.playfabID ? youSprite : null;
	}
}
