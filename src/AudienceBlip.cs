using UnityEngine;
using UnityEngine.UI;

public class AudienceBlip : MonoBehaviour {

    public Image answerIcon;
    public Image bonusImage;
    public Text feedbackText;
    public Button blipButton;
    /// <summary>
    /// Not serialized, so it is only ever set at runtime.
    /// </summary>
    [System.NonSerialized] public int answerIndex;
    

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
