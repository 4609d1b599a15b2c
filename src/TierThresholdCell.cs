/*
 * Table cell for one investment tier. The tier's enum value indexes the parallel name and
 * identifier lists, so values 0 to 3 map to Bronze through Diamond. The reached flag picks colored
 * or gray banner and container sprites. SetTier and SetReached both redraw the cell, while
 * SetProgress sets the bar separately.
 */
using UnityEngine;
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine.UI;

public class TierThresholdCell : TableViewCell
{
    public Text tierNameLabel;
    public Text bonusLabel;
    public Image progressBar;
    public Image tierBanner;

    public Image containerImage;
    public Sprite availableContainer;
    public Sprite lockedContainer;

    InvestmentDetailDialog.InvestmentTier tier;
    List<string> tierNames = new List<string>() { "Bronze", "Silver", "Gold", "Diamond" };
    List<string> tierIdentifiers = new List<string>() { "bronze", "silver", "gold", "diamond" };

    bool reached = true;

    // Use this for initialization
    void Start()
    {
    }

    void Update()
    {
    }

    public void SetTier(InvestmentDetailDialog.InvestmentTier tier)
    {
        this.tier = tier;
        RefreshUI();
    }

    public void SetReached(bool reached)
    {
        this.reached = reached;
        RefreshUI();
    }

    public void SetProgress(float progress)
    {
        // The bar's right anchor moves to the progress fraction of its parent's width.
        progressBar.rectTransform.anchorMax = new Vector2(progress, 1);

        if (progress < 1)
        {
            bonusLabel.color = new Color(0.2f, 0.2f, 0.2f);
        }
        else
        {
            bonusLabel.color = new Color(97f / 255, 201f / 255, 36f / 255);
        }

        // Visibility uses reached as it stands at this call; a later SetReached does not recheck
        // it.
        progressBar.gameObject.SetActive(progress > 0 || reached);
    }

    public void RefreshUI()
    {
        int tierIndex = (int)tier;
        tierNameLabel.text = tierNames[tierIndex];

        if (reached)
        {
            // For example, gold loads "Images/banner-investments-gold@2x".
            tierBanner.sprite = Resources.Load<Sprite>("Images/banner-investments-" + tierIdentifiers[tierIndex] + "@2x");
            containerImage.sprite = availableContainer;
        }
        else
        {
            tierBanner.sprite = Resources.Load<Sprite>("Images/banner-investments-gray@2x");
            containerImage.sprite = lockedContainer;
        }
    }
}
