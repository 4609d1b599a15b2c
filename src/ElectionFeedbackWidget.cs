/*
 * Plays the banner animations for an election. EnterElection slides the cat name in from the left
 * and the opponent name from the right, holds them while a "VS" label pops in and out, then sends
 * each name off the far side. ElectionOver does the same with "ELECTION" and a green "WON" or red
 * "LOST". Every chain is kept in activeTweens, and ClearTweens forces them all to finish, so a new
 * sequence never overlaps an old one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class ElectionFeedbackWidget : MonoBehaviour {
	public Text catName;
	public Text opponentName;
	public Text extraLabel;
	public Text electionLabel;
	public Text wonLabel;
	public RectTransform rectTransform;

	/// <summary>
	/// Chains from the current sequence. Only ClearTweens empties this list.
	/// </summary>
	public List<GoTweenChain>activeTweens = new List<GoTweenChain>();

	void Awake(){
		this.rectTransform = this.GetComponent<RectTransform>();
	}

	public void EnterElection(ElectionLevel level){
		// Finishes any earlier sequence first so its labels do not keep moving under the new one.
		ClearTweens();
		catName.text = GameManager.instance.GetFullCatName().ToUpper();
		opponentName.text = GameManager.instance.currentOpponent.name.ToUpper();

        //Reset positions
        float catNameY = this.catName.rectTransform.anchoredPosition.y;
        float opponentNameY = this.opponentName.rectTransform.anchoredPosition.y;
		// Half the widget width plus half the cat label width puts a label just past the edge. A
		// widget 800 wide and a label 300 wide give 550.
		float distance = this.rectTransform.rect.width * 0.5f + this.catName.rectTransform.rect.width * 0.5f;

		this.catName.rectTransform.anchoredPosition = new Vector2(-distance, catNameY);
		this.opponentName.rectTransform.anchoredPosition = new Vector2(distance, opponentNameY);

		float duration = 0.15f;
		float holdDuration = 1.75f;
		GoTweenChain catOnscreen = new GoTweenChain(); //this calls back to center
		// Each name takes 0.15 s to reach the centre, plays its text effect there, holds for 1.75
		// s and takes 0.15 s to leave, 2.05 s in all.
		GoTweenConfig catCenter = new GoTweenConfig().anchoredPosition(new Vector2(0, catNameY)).setEaseType(GoEaseType.SineInOut).onComplete((AbstractGoTween x) => {
			catName.GetComponent<EpicText>().BeEpic(1.25f, 0.03f);
		});
		catOnscreen.append(new GoTween(this.catName.rectTransform, duration, catCenter));
		catOnscreen.appendDelay(holdDuration);
		// Each name exits on the opposite side, so the two names cross rather than retreat.
		GoTweenConfig catOffscreen = new GoTweenConfig().anchoredPosition(new Vector2(distance, catNameY)).setEaseType(GoEaseType.SineInOut);
		catOnscreen.append(new GoTween(this.catName.rectTransform, duration, catOffscreen));

		GoTweenChain opponentOnscreen = new GoTweenChain(); //this calls back to center
		GoTweenConfig opponentCenter = new GoTweenConfig().anchoredPosition(new Vector2(0, opponentNameY)).setEaseType(GoEaseType.SineInOut).onComplete((AbstractGoTween x) => {
			opponentName.GetComponent<EpicText>().BeEpic(1.25f, 0.03f);
		});
		opponentOnscreen.append(new GoTween(this.opponentName.rectTransform, duration, opponentCenter));
		opponentOnscreen.appendDelay(holdDuration);
		GoTweenConfig opponentOffscreen = new GoTweenConfig().anchoredPosition(new Vector2(-distance, opponentNameY)).setEaseType(GoEaseType.SineInOut);
		opponentOnscreen.append(new GoTween(this.opponentName.rectTransform, duration, opponentOffscreen));
		
		catOnscreen.autoRemoveOnComplete = true;
		catOnscreen.play();
		opponentOnscreen.autoRemoveOnComplete = true;
		opponentOnscreen.play();

		this.extraLabel.gameObject.SetActive(true);
		this.extraLabel.rectTransform.anchoredPosition = new Vector2(0, this.extraLabel.rectTransform.anchoredPosition.y);
		this.extraLabel.rectTransform.localScale = new Vector3(0,0,0);
		extraLabel.text = "VS";
		GoTweenChain vs_tween = new GoTweenChain();
		// VS starts growing as the names arrive. After 0.15 + 0.15 + 1.6 + 0.1 = 2.0 s it has
		// shrunk away and is deactivated.
		vs_tween.appendDelay(duration);
		vs_tween.append(new GoTween(this.extraLabel.rectTransform, duration, new GoTweenConfig().scale(1).onComplete((AbstractGoTween x) => {
			extraLabel.GetComponent<EpicText>().BeEpic(1.25f, 0f);
		})));
		vs_tween.appendDelay(holdDuration - duration);
		vs_tween.append(new GoTween(this.extraLabel.rectTransform, 0.1f, new GoTweenConfig().scale(0)));
		vs_tween.setOnCompleteHandler((AbstractGoTween x) => {
			this.extraLabel.gameObject.SetActive(false);
		});
		vs_tween.autoRemoveOnComplete = true;
		vs_tween.play();

		this.activeTweens.Add(catOnscreen);
		this.activeTweens.Add(opponentOnscreen);
		this.activeTweens.Add(vs_tween);

		// Scheduled at 2.05 s, the end of the longest chain, to snap anything still running to its
		// end and empty the list.
		Invoke("ClearTweens", holdDuration + duration * 2f);
	}

	public void ElectionOver(bool won){
		ClearTweens();

		// Hides VS in case this call cut an entry sequence short.
		this.extraLabel.gameObject.SetActive(false);
		this.electionLabel.text = "ELECTION";
		this.wonLabel.text = won ? "WON" : "LOST";

		Color col;
		ColorUtility.TryParseHtmlString(won ? "#00E505FF" : "#FA3B5BFF", out col);
        wonLabel.color = electionLabel.color = col;

        //Position items
        float distance = this.rectTransform.rect.width * 0.5f + this.catName.rectTransform.rect.width * 0.5f;
        float electionY = this.electionLabel.rectTransform.anchoredPosition.y;
        float wonY = this.wonLabel.rectTransform.anchoredPosition.y;
        this.electionLabel.rectTransform.anchoredPosition = new Vector2(-distance, electionY);
        this.wonLabel.rectTransform.anchoredPosition = new Vector2(distance, wonY);
        
        float duration = 0.15f;
        // The hold is shorter here: 0.15 + 0.7 + 0.15 = 1.0 s per label, the same delay used for
        // the scheduled clear.
        float holdDuration = 0.7f;
        
        GoTweenChain electionOnscreen = new GoTweenChain(); //this calls back to center
        GoTweenConfig electionCenter = new GoTweenConfig().localPosition(new Vector2(0, electionY)).setEaseType(GoEaseType.SineInOut).onComplete((AbstractGoTween x) => {
            electionLabel.GetComponent<EpicText>().BeEpic(2f, 0.1f);
        });
        electionOnscreen.append(new GoTween(this.electionLabel.rectTransform, duration, electionCenter));
        electionOnscreen.appendDelay(holdDuration);
        GoTweenConfig electionOffscreen = new GoTweenConfig().localPosition(new Vector2(distance, electionY)).setEaseType(GoEaseType.SineInOut);
        electionOnscreen.append(new GoTween(this.electionLabel.rectTransform, duration, electionOffscreen));
        
        GoTweenChain wonOnscreen = new GoTweenChain(); //this calls back to center
        GoTweenConfig wonCenter = new GoTweenConfig().localPosition(new Vector2(0, wonY)).setEaseType(GoEaseType.SineInOut).onComplete((AbstractGoTween x) => {
            wonLabel.GetComponent<EpicText>().BeEpic(2f, 0.1f);
        });
        wonOnscreen.append(new GoTween(this.wonLabel.rectTransform, duration, wonCenter));
        wonOnscreen.appendDelay(holdDuration);
        GoTweenConfig wonOffscreen = new GoTweenConfig().localPosition(new Vector2(-distance, wonY)).setEaseType(GoEaseType.SineInOut);
        wonOnscreen.append(new GoTween(this.wonLabel.rectTransform, duration, wonOffscreen));
        
        electionOnscreen.autoRemoveOnComplete = true;
        electionOnscreen.play();
        wonOnscreen.autoRemoveOnComplete = true;
        wonOnscreen.play();
        
        this.activeTweens.Add(electionOnscreen);
        this.activeTweens.Add(wonOnscreen);
        
        Invoke("ClearTweens", holdDuration + duration * 2f);
	}

	void ClearTweens(){
		// Cancels any pending scheduled clear so an older timer cannot cut a newer sequence short.
		this.CancelInvoke("ClearTweens");
		for(int i = 0; i < this.activeTweens.Count; i++){
			// Completing a chain, rather than discarding it, moves it to its end position.
			this.activeTweens[i].complete();
		}
		this.activeTweens.Clear();
	}
}
