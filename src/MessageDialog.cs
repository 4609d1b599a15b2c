using UnityEngine;
using UnityEngine.UI;

public class MessageDialog : MonoBehaviour
{
    public Text msgText;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnEnable()
    {
        // Subscribes on each enable and unsubscribes on close, so one handler is active per
        // opening.
        Singleton<GameController>.instance.OnBackButtonPressed += CloseButtonClicked;
    }

    public void CloseButtonClicked()
    {
        Singleton<GameController>.instance.OnBackButtonPressed -= CloseButtonClicked;
        gameObject.SetActive(false);
    }
}
