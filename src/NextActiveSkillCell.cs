/*
 * Table cell that shows the next politician level an active task can reach: its number, name,
 * picture, a progress bar from the current level, and per-tap payouts at that level. It listens to
 * TaskManager while enabled. It refreshes fully when its own task is upgraded and refreshes the
 * payouts when currency per second changes. UpdateUI picks the current and next levels, then
 * builds a copy of the task set to the next level, and the payout labels are computed from that
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;

public class NextActiveSkillCell : TableViewCell, ITaskManagerListener
{
    public Text nextSkillLevelLabel;
    public Text nextSkillLevelHeaderLabel;
    public Image nextSkillImage;
    public Text nextSkillNameLabel;
    public Text nextSkillBonusLabel;
    public Image nextCashImage;
    public Text nextCashBonusLabel;
    public Image progressBar;
    public int ID;

    private Task _task;
    private Task _nextLevelTask;
    public List<PoliticianLevel> politicianLevels;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnEnable()
    {
        TaskManager.instance.AddListener(this);
    }

    public void OnDisable()
    {
        TaskManager.instance.RemoveListener(this);
    }

    public void SetTask(ActiveTask task)
    {
        _task = task;
        UpdateUI();
    }

    PoliticianLevel GetActiveLevel()
    {
        // Scanning from the end makes the highest reached entry win, which requires
        // politicianLevels to be in ascending order. When the task is below every entry, the first
        // entry is used.
        for (int i = politicianLevels.Count - 1; i >= 0; i--)
        {
            if (_task.Level >= politicianLevels[i].level)
            {
                return politicianLevels[i];
            }
        }

        return politicianLevels[0];
    }

    PoliticianLevel GetNextLevel(PoliticianLevel currentLevel)
    {
        // Returns null after the last entry, and UpdateUI treats that as the maxed state.
        int index = politicianLevels.IndexOf(currentLevel);

        if ((index + 1) < politicianLevels.Count)
        {
            return politicianLevels[index + 1];
        }
        else
        {
            return null;
        }
    }

    public void UpdateUI()
    {
        if (_task == null || politicianLevels == null)
        {
            return;
        }

        PoliticianLevel level = GetActiveLevel();
        PoliticianLevel nextLevel = GetNextLevel(level);

        if (nextLevel != null)
        {
            // A copy of the task with its index moved to the next level, used only to preview
            // values.
            _nextLevelTask = new ActiveTask((ActiveTask)_task);
            _nextLevelTask.SetIndex(nextLevel.level);
            string str = nextLevel.level.ToString();
            this.nextSkillLevelLabel.text = this.nextSkillLevelHeaderLabel.text = str;
            this.nextSkillNameLabel.text = nextLevel.name;
            // Progress within the current band: with levels 10 and 25 and a task at level 16, the
            // fill is (16 - 10) / (25 - 10) = 0.4.
            this.progressBar.fillAmount = ((float)(_task.Level - level.level)) / ((float)(nextLevel.level - level.level));
            this.nextSkillImage.sprite = Resources.Load<Sprite>(nextLevel.image);
            // Shown again, as a recycled cell may have hidden them for a maxed task.
            this.nextSkillImage.enabled = true;
            this.nextSkillBonusLabel.enabled = true;
            this.nextCashBonusLabel.enabled = true;

            //payout parts
            UpdatePayoutLabels();
        }
        else // Nothing to upgrade to
        {
            string str = "";
            this.nextSkillLevelLabel.text = this.nextSkillLevelHeaderLabel.text = str;
            this.nextSkillNameLabel.text = string.Empty;
            // These are hidden here and shown again once a task has a next level.
            this.nextSkillImage.enabled = false;
            this.nextSkillBonusLabel.enabled = false;
            this.nextCashBonusLabel.enabled = false;
        }
    }

    public void UpdatePayoutLabels()
    {
        if (_task == null || _nextLevelTask == null)
        {
            return;
        }
        // Preview per tap: the next level's value times the current task's multiplier. The cash
        // label also multiplies by cash per voter.
        nextSkillBonusLabel.text = (_nextLevelTask.GetValue() * _task.Multiplier()).ToString() + "/tap";
        nextCashBonusLabel.text = (_nextLevelTask.GetValue() * _task.Multiplier() * GameController.instance.CashPerVoter()).ToString() + "/tap";
    }

    public void CurrencyPerSecondUpdated()
    {
        UpdatePayoutLabels();
    }


    public void PassiveTaskUpgraded(PassiveTask passiveTask)
    {

    }

    public void ActiveTaskUpgraded(ActiveTask activeTask)
    {
        // Reference comparison, so only the task this cell was given triggers a refresh.
        if (activeTask == this._task)
        {
            UpdateUI();
        }
    }

}
