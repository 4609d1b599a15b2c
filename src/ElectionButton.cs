/*
 * Colours the run-for-office button by how winnable the next election looks. While that mode is
 * on, OnEnable and then every 0.5 seconds of Update re-run CheckDifficulty. Easy shows gold with
 * particles and pulsing, Normal shows green with pulsing, and Hard shows red with no pulsing.
 * ToggleElectionButton switches modes, moving the button and changing its text and the progress
 * header.
 */
using UnityEngine;
using UnityEngine.UI;

public class ElectionButton : MonoBehaviour {
    public Button button;
    public Text buttonText;
    public PulsatingObject pulsator;
    public GameObject particles;
    public Sprite redSprite;
	public Sprite greenSprite;
    public Sprite goldSprite;

    float elapsed;
    /// <summary>
    /// Captured in Start so that leaving run-for-office mode can return the button to its original
    /// height.
    /// </summary>
    float electionButtonY;
    public enum Difficulty{
        Easy,
        Normal,
        Hard
    }
    bool runForOfficeMode;

	void Start () {
        electionButtonY = this.transform.localPosition.y;
	}
	
	void Update () {
        elapsed += Time.deltaTime;
        if(elapsed >= 0.5f){
            elapsed = 0;
            UpdateUI();
        }
	}

    void OnEnable(){
        UpdateUI();
    }

    void UpdateUI(){
        if(runForOfficeMode){
            this.SetDifficulty(this.CheckDifficulty());
        }
    }

    void SetDifficulty(Difficulty diff){
        if(diff == Difficulty.Easy){
            this.button.image.sprite = goldSprite;
            particles.SetActive(true);
            if(!pulsator.Pulsing){
                pulsator.StartPulsing();
            }
        }else if (diff == Difficulty.Normal){
            this.button.image.sprite = greenSprite;
            particles.SetActive(false);
            if(!pulsator.Pulsing){
                pulsator.StartPulsing();
            }
        }else {
            this.button.image.sprite = redSprite;
            particles.SetActive(false);
            if(pulsator.Pulsing){
                pulsator.StopPulsing();
            }
        }
    }

    /// <summary>
    /// Compares the player's estimated votes per second with the opponent's. With 10,000 voters at
    /// a 0.05 rate the opponent makes 500. With thresholds of 2 and 1, a player total of 1,200 is
    /// Easy, 700 is Normal and 400 is Hard.
    /// </summary>
    Difficulty CheckDifficulty(){
        ElectionLevel nextLevel = GameManager.instance.GetNextElectionLevel();
        double opponentMin = nextLevel.GetVoterCount();
        double opponentDPS = opponentMin * BoostManager.instance.GetConstantValue("opponent_avg_dps_percent", 0.05);
        // The first active task is treated as the tap task, so the list must not be empty.
        ActiveTask clickTask = TaskManager.instance.activeTasks[0];
        double votesPerTap = clickTask.GetValue() * clickTask.Multiplier();
        votesPerTap *= (1 + BoostManager.instance.GetConstantValue("voters_per_tap_percent", 0));
        
        //Passive bonus to DPS from taps
        double passivedps = BoostManager.instance.GetConstantValue("tap_bonus_vps_percent", 0)*TaskManager.instance.CurrencyPerSecond(false, false, "votes");
        votesPerTap += passivedps;
        
        double totalDPS = TaskManager.instance.CurrencyPerSecond(true, true, "votes");
        // Taps become a rate by multiplying votes per tap by the taps-per-second constant.
        double estimatedTapDPS = votesPerTap * BoostManager.instance.GetConstantValue("estimated_taps_per_second", 4);
        totalDPS = totalDPS+estimatedTapDPS;
        
        bool easy = totalDPS > opponentDPS * BoostManager.instance.GetConstantValue("easy_election_threshold", 2);
        bool normal = totalDPS >= opponentDPS * BoostManager.instance.GetConstantValue("normal_election_threshold", 1);
        
		if (easy) {
			return Difficulty.Easy;
		} else if (normal) {
			return Difficulty.Normal;
		} else {
			return Difficulty.Hard;
		}
    }

    public void ToggleElectionButton(bool runForOffice){
        this.runForOfficeMode = runForOffice;
        if(runForOffice){
            buttonText.text = "HOLD";
            (this.transform as RectTransform).SetY(0);
            GameController.instance.progressWidget.headerLabel.text = "Next Election";
            UpdateUI();
        }
        else {
            buttonText.text = "LEAVE";
            // Leave mode always forces red and stops the effects, without calling CheckDifficulty.
            button.image.sprite = redSprite;
            (this.transform as RectTransform).SetY(electionButtonY);
            GameController.instance.progressWidget.headerLabel.text = "Election For";
            particles.SetActive(false);
            if(pulsator.Pulsing){
                pulsator.StopPulsing();
            }
        }
    }

}
