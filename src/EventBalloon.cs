using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds sprites and images for a balloon and present; no behaviour is defined here.
/// </summary>
public class EventBalloon : MonoBehaviour
{
    public Sprite poppedSprite;
    public Sprite openedPresentSprite;
    public Image balloon;
    public Image present;
    
    // Use this for initialization
    void Start ()
    {
	   
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
