/*
 * Plays a one-shot "Campaign Starting For" intro in a coroutine and then deactivates the dialog.
 * The cat image grows while the header slides in from the left and the position name from the
 * right. After a 1 s pause with EpicText running, the labels keep moving off the opposite sides
 * and the cat shrinks.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class NewPositionDialog : MonoBehaviour 
{
	public Image catImage;
	public Text headerLabel;
	public Text positionLabel;
	public RectTransform outerContainerRect;

	// Use this for initialization
	void Start () 
	{
	}
	
	public void ShowNewPosition(ElectionLevel newPosition) {
		
		StartCoroutine(_ShowNewPosition(newPosition));
	}
	
	public IEnumerator _ShowNewPosition(ElectionLevel newPosition) {
		
		headerLabel.text = "Campaign Starting For";
		positionLabel.text = newPosition.name;
		
		// Places each label half a container width plus half a header width from the centre. A
		// container 800 wide with a header 400 wide gives −600 and +600.
		float leftEdge = -outerContainerRect.rect.width * 0.5f - headerLabel.rectTransform.rect.width * 0.5f;
		float rightEdge = -leftEdge;
		
		float headerY = headerLabel.rectTransform.anchoredPosition.y;
		float posY = positionLabel.rectTransform.anchoredPosition.y;
		
		Vector2 headerStart = new Vector2(leftEdge, headerY);
		Vector2 posStart = new Vector2(rightEdge, posY);
		
		Vector2 headerEnd = new Vector2(rightEdge, headerY);
		Vector2 posEnd = new Vector2(leftEdge, posY);
		
		Vector2 centerHeader = new Vector2(0, headerLabel.rectTransform.anchoredPosition.y);
		Vector2 centerPos = new Vector2(0, positionLabel.rectTransform.anchoredPosition.y);
		
		Vector3 tinyScale = 0.1f * Vector3.one;
		Vector3 hugeScale = 5.0f * Vector3.one;
		
		catImage.transform.localScale = tinyScale;
		headerLabel.rectTransform.anchoredPosition = headerStart;
		positionLabel.rectTransform.anchoredPosition = posStart;
		
		float elapsed = 0.0f;
		float duration = 1.0f;
		
		while (elapsed < duration) {
			float t = elapsed / duration;
			// Lerp clamps t, so with t1 the labels wait for the first third (t1 < 0) and then
			// reach the centre at t = 1. Meanwhile t2 lets the cat reach full size by t ≈ 0.67.
			float t1 = (1.5f * t) - 0.5f;
			float t2 = 1.5f * t;
					
			catImage.transform.localScale = Vector3.Lerp(tinyScale, hugeScale,t2);
			headerLabel.rectTransform.anchoredPosition = Vector2.Lerp(headerStart, centerHeader, t1);
			positionLabel.rectTransform.anchoredPosition = Vector2.Lerp(posStart, centerPos, t1);
			
			elapsed += Time.deltaTime;
			yield return null;
		}
		
		// The frames may end just short of t = 1, so the final poses are set explicitly.
		catImage.transform.localScale = Vector3.Lerp(tinyScale, hugeScale, 1.0f);
		headerLabel.rectTransform.anchoredPosition = Vector2.Lerp(headerStart, centerHeader,1.0f);
		positionLabel.rectTransform.anchoredPosition = Vector2.Lerp(posStart, centerPos, 1.0f);
		
		
		elapsed = 0.0f;
		
		positionLabel.GetComponent<EpicText>().BeEpic(1.55f);
		
		yield return new WaitForSeconds(1.0f);
		
		while (elapsed < duration) {
			float t = elapsed / duration;
			float t1 = (1.5f * t) - 0.5f;
			float t2 = 1.5f * t;
			
			// The timing is reversed here: the labels exit during the first two-thirds (t2), and
			// the cat shrinks during the last two-thirds (t1).
			catImage.transform.localScale = Vector3.Lerp(hugeScale, tinyScale, t1);
			headerLabel.rectTransform.anchoredPosition = Vector2.Lerp(centerHeader,headerEnd, t2);
			positionLabel.rectTransform.anchoredPosition = Vector2.Lerp(centerPos, posEnd, t2);
						
			elapsed += Time.deltaTime;
			yield return null;
		}
		
		catImage.transform.localScale = Vector3.Lerp(hugeScale, tinyScale, 1.0f);
		headerLabel.rectTransform.anchoredPosition = Vector2.Lerp(centerHeader, headerEnd, 1.0f);
		positionLabel.rectTransform.anchoredPosition = Vector2.Lerp(centerPos, posEnd, 1.0f);
		yield return null;
		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
