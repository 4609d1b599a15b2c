/*
 * Scrolls its text to the left like a ticker at 50 units per second. Once it has moved its own
 * width left of where it started, it jumps to the parent's right edge and swaps in the latest
 * message.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsFeed : MonoBehaviour
{
    const float moveRate = 50.0f;

    private Vector2 origPos;
    private RectTransform rectTransform;
    private RectTransform parentTransform;

    private string _newMsg;

    // Use this for initialization
    void Start()
    {
        rectTransform = transform as RectTransform;
        parentTransform = transform.parent as RectTransform;
        origPos = (Vector2)rectTransform.localPosition;
        _newMsg = GetComponent<Text>().text;
    }

    // Update is called once per frame
    void Update()
    {
        // Example: a label 300 units wide wraps after about 6 s. SetMessage only stores the text,
        // so a new message appears at the next wrap.
        if ((origPos.x - rectTransform.localPosition.x) >= rectTransform.rect.width)
        {
            rectTransform.localPosition = new Vector2(parentTransform.rect.width, origPos.y);
            GetComponent<Text>().text = _newMsg;
        }
        else
        {
            rectTransform.localPosition = new Vector2(rectTransform.localPosition.x - Time.deltaTime * moveRate, origPos.y);
        }
    }

    public void SetMessage(string msg)
    {
        _newMsg = msg;
    }
}
