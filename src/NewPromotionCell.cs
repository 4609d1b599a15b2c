/*
 * Keeps a table cell's label showing the count of unused promotion currency and a twinkle effect
 * running while the cell is enabled. Tapping the cell stops the twinkle and asks GameController to
 * grant a promotion.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class NewPromotionCell : Tacticsoft.TableViewCell
{
	public Text mainLabel;
	public Text buttonLabel;
	public Button button;
	public ParticleSystem twinkleEmitter;
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{

	}
	
	void OnEnable() {
		if (twinkleEmitter.isPlaying == false) {
			twinkleEmitter.Play();
		}
		// Started by name so that OnDisable can stop it with StopCoroutine by the same string.
		StartCoroutine("MainLabelRoutine");
		UpdateMainLabel();
	}
	
	void OnDisable() {
		if (twinkleEmitter.isPlaying == true) {
			// Pause rather than Stop, so the effect resumes when the cell is enabled again.
			twinkleEmitter.Pause();
		}
		StopCoroutine("MainLabelRoutine");
	}
	
	void UpdateMainLabel()
	{
		var grants = Singleton<IdleEngine.GildManager>.instance.UnusedGildCurrency();
		// Only exactly 1 takes the singular, so 0 reads "0 New Staff Promotions Available!".
		var promotionWord = grants == 1 ? "Promotion" : "Promotions";
		var colorHex = "#6ee32aff";
		mainLabel.text = string.Format("<color={0}>{1}</color> New Staff {2} Available!", colorHex, grants, promotionWord);
	}
	
	private IEnumerator MainLabelRoutine()
	{
		// Refreshes every 0.25 s, so the count follows spending made elsewhere while the cell is
		// visible.
		while (isActiveAndEnabled) {
			UpdateMainLabel();
			yield return new WaitForSeconds(0.25f);
		}
	}

	public void ButtonTapped()
	{		
		if (twinkleEmitter.isPlaying) {
			twinkleEmitter.Stop();
		}
		OpenPromotionDialog();
	}
	
	public void OpenPromotionDialog() {
		Singleton<GameController>.instance.GrantNewPromotion();
	}
}
