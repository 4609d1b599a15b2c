/*
 * Presents staff promotion progress. SetStaff copies the staff list, builds promotion and tier
 * lookups keyed by task identifier, and spawns one cell per staff member. Each cell previews its
 * scene, shows its promotion count and a fill toward the next tier threshold, and reports taps
 * through its delegate. OnEnable refreshes the lookups, the cells and the team set-bonus labels,
 * opens the detail panel for the first member, and subscribes to the back button, which
 * CloseDialogPressed unsubscribes. The lookups must exist before UpdateSetInfo or StaffCellTapped
 * run, because both index them by identifier.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tacticsoft;
using IdleEngine;
using Opencoding.CommandHandlerSystem;
using UnityEngine.UI;
using System.Globalization;

public class StaffPromotionCell : MonoBehaviour
{
    public PassiveTask staff;
    public RectTransform staffSceneContainer;
    public InvestmentScene staffScene;
    public Text promotionCount;
    public Image progressBar;
    public GameObject progressBarContainer;

    public delegate void StaffCellSelected(PassiveTask staff);
    public StaffCellSelected OnStaffCellSelected;
    
    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetStaffMember(PassiveTask staffTask)
    {
        this.staff = staffTask;
        RefreshUI();
    }

    /// <summary>
    /// Reads live promotion data from GildManager rather than from the dialog's cached maps, so a
    /// cell can refresh on its own.
    /// </summary>
    public void RefreshUI()
    {
        // Set promotion count
        int promoCount = GildManager.instance.GildLevelOfPassiveTask(staff);

        // Remove scene
        if (staffScene != null)
        {
            // The previous preview is destroyed first, so repeated refreshes replace the scene
            // instead of stacking copies in the container.
            Destroy(staffScene.gameObject);
        }

        // Build scene
        // @Note: Load scene based on image string, resource
        InvestmentScene scenePrefab = Resources.Load<InvestmentScene>(staff.image);

        // If no resource exists at staff.image, the cell gets no preview, but its text and bar
        // still update.
        if(scenePrefab != null)
        {
            staffScene = GameObject.Instantiate(scenePrefab);

            staffScene.gameObject.SetActive(true);
            staffScene.transform.SetParent(staffSceneContainer, false);
            // The preview is placed 4 units up and scaled to 0.65 inside the container, with a
            // population of one. It is marked as owned only once the member has at least one
            // promotion.
            staffScene.transform.localPosition = new Vector3(0, 4, 0);
            staffScene.transform.localScale = 0.65f * Vector3.one;
            staffScene.SetOwned(promoCount > 0);
            staffScene.SetPopulation(1);

            staffScene.Pause();
        }

        promotionCount.text = promoCount.ToString("D");

        progressBarContainer.SetActive(promoCount > 0);

        // Figure out our progress
        int tierIndex = GildManager.instance.GildTierOfPassiveTask(staff);
        // While a higher threshold exists, the bar fills toward the current tier's target; for
        // example, 3 promotions against a threshold of 5 gives 0.6. Past every threshold the bar
        // stays full.
        if (tierIndex < GildManager.instance.GildTierThresholds.Count)
        {
            int maximum = GildManager.instance.GildTierThresholds[tierIndex];
            progressBar.fillAmount = (float)promoCount / (float)maximum;
        }
        else
        {
            progressBar.fillAmount = 1;
        }
    }

    public void CellPressed()
    {
        // The delegate is invoked only when a listener is attached; the dialog attaches one when
        // it creates the cell.
        if (OnStaffCellSelected != null)
            OnStaffCellSelected(staff);
    }
}

public class StaffPromotionDialog : MonoBehaviour
{
    public Text headerLabel;
    public Text tapForDetailsLabel;

    public Text detailStaffName;
    public Text detailStaffGlobalBonusLabel;
    public Text detailStaffSpecificBonusLabel;
    public Text detailTierLowLabel;
    public Text detailTierHighLabel;
    public Text detailTierProgressLabel;
    public Image detailTierBar;
    public InvestmentScene detailStaffScene;
    public RectTransform detailStaffSceneContainer;
    public RectTransform detailContainer;
    public RectTransform cellContainer;
    public StaffPromotionCell staffCellPrefab;
    public Text currentSetBonusLabel;
    public Text nextSetBonusLabel;

    public List<PassiveTask> staff;
    /// <summary>
    /// Cells are kept in the same order as staff, and UpdateCells pairs the two lists by index.
    /// </summary>
    List<StaffPromotionCell> cells = new List<StaffPromotionCell>();

    /// <summary>
    /// UpdateMaps rebuilds both maps from scratch, keyed by task identifier, so two tasks sharing
    /// an identifier keep only the later task's values.
    /// </summary>
    public Dictionary<string, int> promoMap;
    public Dictionary<string, int> tierMap;
    public PassiveTask selectedStaff;
    int setProgress = 0;

    // Use this for initialization
    void Start()
    {
        // Start runs after the first OnEnable, so this resets the panel to the tap hint only when
        // no cells have been created yet.
        if(cells.Count == 0)
        {
            tapForDetailsLabel.gameObject.SetActive(true);
            detailContainer.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnEnable()
    {
        // Refresh promo maps
        UpdateMaps();

        // Update UI
        UpdateCells();
        UpdateSetInfo();

        // Fire first cell detail
        if(cells.Count > 0)
        {
            // The first member's details open without the tap sound. If that member is still
            // selected from an earlier opening, this call collapses the panel instead.
            StaffCellTapped(staff[0], false);
        }

        // Add Backbutton listener
        GameController.instance.OnBackButtonPressed += CloseDialogPressed;
    }

    public void SetStaff(List<PassiveTask> staffTasks)
    {
        staff = new List<PassiveTask>(staffTasks);

        // Update maps
        UpdateMaps();

        // Remove any existing cells, and create cells for staff
        ClearAndCreateCells();

        // Check if we have to scroll
        RectTransform parentTrans = cellContainer.parent as RectTransform;
        ScrollRect scrollRect = parentTrans.parent.GetComponent<ScrollRect>();
        scrollRect.enabled = parentTrans.rect.height < cellContainer.rect.height;
    }

    public void UpdateMaps()
    {
        promoMap = new Dictionary<string, int>();
        tierMap = new Dictionary<string, int>();

        for (int i = 0; i < staff.Count; i++)
        {
            PassiveTask passiveTask = staff[i];
            promoMap[passiveTask.identifier] = GildManager.instance.GildLevelOfPassiveTask(passiveTask);
            tierMap[passiveTask.identifier] = GildManager.instance.GildTierOfPassiveTask(passiveTask);
        }
    }

    public void UpdateSetInfo()
    {
        string color = "#6ee32aff";
        int completedSets = GildManager.instance.completedSets;

        // Counts the staff whose promotions already exceed the completed set count, that is, those
        // who already meet the next set's requirement.
        setProgress = 0;
        for (int i = 0; i < staff.Count; i++)
        {
            PassiveTask passiveTask = staff[i];
            int promotions = promoMap[passiveTask.identifier];
            if (promotions > completedSets)
            {
                setProgress += 1;
            }
        }

        if (completedSets > 0)
        {
            string promotionsWord = completedSets == 1? "promotion" : "promotions";
            // The bonus scales linearly with completed sets; for example, two sets with a set
            // bonus of 0.1 show "20%".
            string boostText = PercentForDouble(completedSets * GildManager.instance.GildSetBonus);
            currentSetBonusLabel.text = string.Format("Current Team Bonus: <color={0}>{1} All Staff Bonus</color>", color, boostText, promotionsWord);
        }
        else
        {
            currentSetBonusLabel.text = "Play Live Events to earn Promotions!";
        }

        string nextBonusText = PercentForDouble((completedSets + 1) * GildManager.instance.GildSetBonus);
        string timesString = completedSets > 0? "times" : "time";
        // The format slots are: 0 the next set number, 1 the highlight color, 2 the next bonus,
        // and 3 the singular or plural word. With no completed sets the label reads "1 time".
        nextSetBonusLabel.text = string.Format("Promote all staff <color={1}>{0}</color> {3} for <color={1}>{2} All Staff Boost</color>", completedSets + 1, color, nextBonusText, timesString);
    }

    public void CloseDialogPressed()
    {
        GameController.instance.OnBackButtonPressed -= CloseDialogPressed;

        GameController.instance.HidePromotionDialog();

        // Clearing the selection means the next OnEnable opens the first member's details rather
        // than toggling them shut.
        selectedStaff = null;
        tapForDetailsLabel.gameObject.SetActive(true);
        detailContainer.gameObject.SetActive(false);
    }
        
    #region Cells

    public void UpdateCells(string staffID = null)
    {
        // Update every cell
        if(staffID == null)
        {
            // The maps are rebuilt here so that later detail taps read current values; each cell
            // fetches its own data.
            UpdateMaps();

            for (int i = 0; i < staff.Count; i++)
            {
                // Expects cells to have been created from this same staff list, one cell per
                // member.
                cells[i].SetStaffMember(staff[i]);
            }
        }
    }

    public void ClearAndCreateCells()
    {
        for (int i = 0; i < cells.Count; i++)
        {
            // Old cells are destroyed and the list is cleared before rebuilding, which keeps cells
            // one-to-one with staff.
            Destroy(cells[i].gameObject);
        }

        cells.Clear();

        for (int i = 0; i < staff.Count; i++)
        {
            StaffPromotionCell cell = GameObject.Instantiate<StaffPromotionCell>(staffCellPrefab);
            cell.transform.SetParent(cellContainer, false);
            cell.gameObject.SetActive(true);
            cell.SetStaffMember(staff[i]);

            cell.OnStaffCellSelected += (PassiveTask passiveTask) => 
            {
                StaffCellTapped(passiveTask);
            };

            cells.Add(cell);
        }
    }

    public void StaffCellTapped(PassiveTask staff, bool playAudio = true)
    {
        if(playAudio)
            AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioPriority.General, false, false, 1.0f);

        // Close
        if (selectedStaff == staff)
        {
            selectedStaff = null;
            tapForDetailsLabel.gameObject.SetActive(true);
            detailContainer.gameObject.SetActive(false);
        }
        else
        {
            selectedStaff = staff;
            tapForDetailsLabel.gameObject.SetActive(false);
            detailContainer.gameObject.SetActive(true);

            // Detail Name
            detailStaffName.text = staff.displayName;

            // Detail tier
            int tier = tierMap[staff.identifier];
            // Tiers are zero-based in the data but shown one-based, so tier 0 shows "Tier 1" and
            // "Tier 2".
            detailTierLowLabel.text = string.Format("Tier {0}", (tier + 1));
            detailTierHighLabel.text = string.Format("Tier {0}", (tier + 2));
            // Progress text and bar show the way to a higher tier while one exists, e.g. 6 of 10
            // gives "6/10" and a fill of 0.6; maxed out, the bar is full.
            if (tier < GildManager.instance.GildTierThresholds.Count)
            {
                // Set progress for tier label
                float prog = (float)promoMap[staff.identifier];
                float total = GildManager.instance.GildTierThresholds[tier];
                detailTierProgressLabel.text = string.Format("{0}/{1}", prog, total);
                detailTierBar.fillAmount = prog / total;
            }
            else
            {
                detailTierProgressLabel.text = "Maxed Out!";
                detailTierBar.fillAmount = 1f;
            }

            // Staff bonus label
            double taskBonus = GildManager.instance.TaskBoostMultiplier(staff);
            string taskBonusString = PercentForDouble(taskBonus); 

            double tierBonus = GildManager.instance.TierBoostMultiplier(staff);
            string tierBonusString = PercentForDouble(tierBonus); 
            detailStaffSpecificBonusLabel.text = string.Format("+{0} Bonus", taskBonusString);
            detailStaffGlobalBonusLabel.text = string.Format("+{0} All Staff Boost", tierBonusString);

            // Detail scene
            if (detailStaffScene != null)
            {
                Destroy(detailStaffScene.gameObject);
            }

            // Built like the cell preview from the same resource path, except that Pause is not
            // called on it.
            InvestmentScene scenePrefab = Resources.Load<InvestmentScene>(staff.image);

            if(scenePrefab != null)
            {
                detailStaffScene = GameObject.Instantiate(scenePrefab);

                detailStaffScene.gameObject.SetActive(true);
                detailStaffScene.transform.SetParent(detailStaffSceneContainer, false);
                detailStaffScene.transform.localPosition = new Vector3(0, 4, 0);
                detailStaffScene.transform.localScale = 0.65f * Vector3.one;
                detailStaffScene.SetOwned(promoMap[staff.identifier] > 0);
                detailStaffScene.SetPopulation(1);
            }
        }
    }

    private string PercentForDouble(double dbl)
    {
        // P0 rounds to a whole percent, and pattern 1 puts no space before the sign, so 0.25
        // becomes "25%" and -0.25 becomes "-25%".
        return dbl.ToString("P0", new NumberFormatInfo() {PercentPositivePattern = 1, PercentNegativePattern = 1});
    }

    #endregion
}
