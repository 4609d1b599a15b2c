/*
 * Table cell whose open button asks the ad manager to show the offerwall. The click listener is
 * attached once, in Start.
 */
using UnityEngine;
using Tacticsoft;
using UnityEngine.UI;
using Spine.Unity;

public class OfferwallCell : TableViewCell
{
    public Image offerwallIcon;
    public Text offerwallTitleLabel;
    public Text offerwallDescriptionLabel;
    public Button openButton;

    // Use this for initialization
    void Start()
    {
        openButton.onClick.AddListener(() => {
            OpenOfferwall();
        });

    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OpenOfferwall() {
        AdManager.instance.showOfferwall();
    }
}
