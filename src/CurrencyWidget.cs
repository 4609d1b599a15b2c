using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a currency label and icon for other code to fill in.
/// </summary>
public class CurrencyWidget : MonoBehaviour
{
    public Text currencyLabel;
    public Image currencyIcon;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
