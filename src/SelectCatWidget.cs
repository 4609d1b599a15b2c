/*
 * Setup screen where the player picks a skin from the owned skins and edits the cat's name and
 * slogan. OnEnable rebuilds the owned-skin list. ReloadUI shows the equipped skin in the middle
 * with its wrapping neighbours left and right, and the arrow buttons equip a neighbour and reload.
 * Name and slogan edits are sent to GameManager, and the fields are then refilled from GameManager
 * so they show the stored value. StartClicked saves and raises the background curtain before
 * hiding the widget.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SelectCatWidget : MonoBehaviour {

    public Image background;
    public Text bannerLabel;
    public Image blocker;

    public Cat selectedCat;
    public Cat leftCat;
    public Cat rightCat;

    public Button leftButton;
    public Button rightButton;

    public Text nameLabel;
    public Text sloganLabel;

    public InputField nameInput;
    public InputField sloganInput;

    public Button randomNameButton;
    public Button randomSloganButton;
    public Button startButton;


    List<CatAccessory> skins;
    List<string> randomNames;
    List<string> randomSlogans;

    private CatAccessory currentSkin;
    private CatAccessory leftSkin;
    private CatAccessory rightSkin;

    void Awake() {
        this.randomNames = new List<string>() {
            "Bella", "Tigger", "Chloe", "Shadow", "Oliver", "Kitty",
            "Lucy", "Molly", "Jasper", "Oreo", "Smokey", "Gizmo",
            "Luna", "Simba", "Charlie", "Tiger", "Angel", "Jack",
            "Lily", "Peanut", "Toby", "Loki", "Baby", "Midnight",
            "Princess", "Sophie"
        };

        this.randomSlogans = new List<string>() {
            "Cat, baby, Cat", "Cat Power", "Don't mess with Cat",
            "Cat for all and all for Cat", "Go For Cat", "Got Cat?",
            "Rally Around Cat", "The Cat You Can Trust!", "We Want Cat",
            "I like Cat", "I still like Cat", "Cat Now", "Cat's the One",
            "The People's Cat", "Yes Cat Can", "All in for Cat", "Cat!"
        };
    }

	void OnEnable () {
        var allSkins = Singleton<CustomizationManager>.instance.accessoriesByCategory[CatAccessory.AccessoryCategory.Skin];
        this.skins = new List<CatAccessory>();

        // Only owned skins are kept, in the manager's order, so the carousel cycles through those
        // alone.
        for(var i = 0; i < allSkins.Count; i++) {
            var skin = allSkins[i];

            if (skin.owned)
                this.skins.Add(skin);
        }
	}

	void Start () {
        ReloadUI();
	}

	void Update () {

	}

    public void ReloadUI() {
        nameInput.text = Singleton<GameManager>.instance.GetFullCatName();
        sloganInput.text = Singleton<GameManager>.instance.catSlogan;

        this.currentSkin = Singleton<CustomizationManager>.instance.equippedAccessories[CatAccessory.AccessoryCategory.Skin];

        // If the equipped skin is not in the owned list this is -1. The wrapping below then makes
        // left the last owned skin and right the first.
        var currentSkinIndex = this.skins.FindIndex(a => a.identifier.Equals(this.currentSkin.identifier));

        this.selectedCat.SetSkin(this.currentSkin.attachmentName);

        // Both neighbours wrap around. For example, with 3 skins and the current skin at index 0,
        // left is index 2 and right is index 1; at index 2, right wraps to 0.
        var leftIndex = currentSkinIndex - 1;
        if (leftIndex < 0)
            leftIndex = this.skins.Count - 1;

        this.leftSkin = this.skins[leftIndex];
        this.leftCat.SetSkin(this.leftSkin.attachmentName);

        var rightIndex = currentSkinIndex + 1;
        if (rightIndex == this.skins.Count)
            rightIndex = 0;

        this.rightSkin = this.skins[rightIndex];
        this.rightCat.SetSkin(this.rightSkin.attachmentName);
    }

    public void LeftButtonClicked() {
        Singleton<CustomizationManager>.instance.EquipAccessory(CatAccessory.AccessoryCategory.Skin, leftSkin);
        ReloadUI();
    }

    public void RightButtonClicked() {
        Singleton<CustomizationManager>.instance.EquipAccessory(CatAccessory.AccessoryCategory.Skin, rightSkin);
        ReloadUI();
    }

    /// <summary>
    /// Empty text is not saved. Either way the field is rewritten from GetFullCatName, which undoes
    /// an emptied field.
    /// </summary>
    public void NameEditingFinished() {
        if(nameInput.text.Length > 0)
            Singleton<GameManager>.instance.SetName(nameInput.text);

        nameInput.text = Singleton<GameManager>.instance.GetFullCatName();
    }

    public void RandomNameClicked() {

        string randomName = null;
        // Draws again until the pick differs from the current text, so each press changes the
        // name. This requires at least two distinct names in the list.
        while(randomName == null || randomName == nameInput.text) {
            randomName = randomNames[Random.Range(0, randomNames.Count)];
        }

        nameInput.text = randomName;
        NameEditingFinished();
    }

    public void SloganEditingFinished() {
        if (sloganInput.text.Length > 0)
            Singleton<GameManager>.instance.SetSlogan(sloganInput.text);

        sloganInput.text = Singleton<GameManager>.instance.catSlogan;
    }

    public void RandomSloganClicked() {

        string randomSlogan = null;
        while(randomSlogan == null || randomSlogan == sloganInput.text) {
            randomSlogan = randomSlogans[Random.Range(0, randomSlogans.Count)];
        }

        sloganInput.text = randomSlogan;
        SloganEditingFinished();
    }

    public void StartClicked() {
        Singleton<GameManager>.instance.SaveCatInformation();

        // The background rises by its own height over 1.2 seconds with sine easing while the
        // blocker is on. On completion a tap sound plays, the widget deactivates, the background
        // moves back down by the same height, and the blocker turns off.
        var backgroundRect = this.background.rectTransform;
        float heightOfCurtain = backgroundRect.rect.height;
        var destinationPosition = (Vector2)(backgroundRect.localPosition + new Vector3(0, heightOfCurtain, 0));

        var config = new GoTweenConfig();
        config.localPosition(destinationPosition);
        config.setEaseType(GoEaseType.SineInOut);
        config.onComplete(y => {
            Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General, false, false, 1.0f);

            gameObject.SetActive(false);
            backgroundRect.localPosition += new Vector3(0, -heightOfCurtain, 0);
            blocker.enabled = false;
        });
        Go.to(backgroundRect.transform, 1.2f, config);
        blocker.enabled = true;
    }
}
