/*
 * A yes/no dialog that stays hidden until ShowDialog sets its message, shows or hides the cancel
 * button, stores an optional result callback, subscribes to the game controller's back-button
 * event and activates itself. The OK button, the cancel button and the back button all end in
 * OkButtonClicked or CancelButtonClicked. Each of these unsubscribes from the back button, plays a
 * tap sound, passes true or false to the callback and clears it, then destroys or just deactivates
 * the object depending on destroyOnClose. SetOpponent can also show an opponent's Spine character
 * beside the text.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;


/*
 * How to use:
 * GenericDialog popup = Instantiate(modalPrefab);
 * popup.ShowDialog("Are you sure?", True, DialogCallback);
 * void DialogCallback(bool result)
 * {
 *      do something
 * }
 */
 
public class GenericDialog : MonoBehaviour
{
    public Text label;
    public Button okButton;
    public Button cancelButton;
    public bool backButtonMeansAccept = true;
    public bool destroyOnClose = true;
    public RectTransform characterContainer;

    private GenericDialogResult callback;

    /// <summary>
    /// Hides the dialog as soon as it is created, so a freshly instantiated prefab stays invisible
    /// until ShowDialog turns it on.
    /// </summary>
    void Awake()
    {
        gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Treats the back button as one of the two buttons. The click handlers unsubscribe again,
    /// which does no harm because removing a delegate that is not in the list does nothing.
    /// </summary>
    void BackButtonPressed()
    {
        GameController.instance.OnBackButtonPressed -= BackButtonPressed;

        if (backButtonMeansAccept)
        {
            OkButtonClicked();
        }
        else
        {
            CancelButtonClicked();
        }
    }

    /// <summary>
    /// Needs a SkeletonGraphic somewhere under characterContainer. Initialize(true) rebuilds it
    /// from the new asset and skin, and SetToSetupPose returns every bone to its rest pose before
    /// the container is shown.
    /// </summary>
    public void SetSpineCharacter(SkeletonDataAsset asset, string skinName)
    {
        SkeletonGraphic skeleton = characterContainer.GetComponentInChildren<SkeletonGraphic>();
        skeleton.skeletonDataAsset = asset;
        skeleton.initialSkinName = skinName;
        skeleton.SetAllDirty();
        skeleton.Initialize(true);
        skeleton.Skeleton.SetToSetupPose();
        characterContainer.gameObject.SetActive(true);
    }

    /// <summary>
    /// A null opponent, or a skeleton name with no asset under Animations/Opponents, leaves the
    /// character container as it was. A null or empty skin falls back to "default".
    /// </summary>
    public void SetOpponent(Opponent opponent)
    {
        SkeletonDataAsset asset = null;

        if (opponent != null)
        {
            asset = Resources.Load("Animations/Opponents/" + opponent.skeleton) as SkeletonDataAsset;
        }
        if (asset != null)
        {
            string skin = "default";
            if (opponent.skin != null && opponent.skin.Length > 0)
            {
                skin = opponent.skin;
            }
            SetSpineCharacter(asset, skin);
        }
    }

    public delegate void GenericDialogResult(bool okay);

    public void OkButtonClicked()
    {
        GameController.instance.OnBackButtonPressed -= BackButtonPressed;
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        
        if (callback != null)
        {
            callback(true);
        }
        // Cleared after the call, so a second click before the object goes away does not report a
        // result again.
        callback = null;

        if (destroyOnClose)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void CancelButtonClicked()
    {
        GameController.instance.OnBackButtonPressed -= BackButtonPressed;
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        
        if (callback != null)
        {
            callback(false);
        }
        callback = null;

        if (destroyOnClose)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Nothing here sets backButtonMeansAccept back to true, so after one show with a cancel button
    /// the back button keeps meaning cancel on a reused dialog.
    /// </summary>
    public void ShowDialog(string labelText, bool showCancel = false, GenericDialogResult callback = null)
    {
        this.callback = callback;

        label.text = labelText;
        cancelButton.gameObject.SetActive(showCancel);

        if (showCancel)
        {
            backButtonMeansAccept = false;
        }

        // Each show adds a back-button handler; closing the dialog removes it.
        GameController.instance.OnBackButtonPressed += BackButtonPressed;

        gameObject.SetActive(true);
    }
}
