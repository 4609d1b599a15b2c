/*
 * Shows an opponent's Spine skeleton in the UI, loaded from Animations by skeleton name and using
 * the opponent's skin. It also has helpers to loop or clear the animation on track 0.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class OpponentCell : MonoBehaviour
{
    public Opponent opponent;
    public SkeletonGraphic skeleton;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetOpponent(Opponent newOpponent)
    {
        // The data asset is reloaded only when there is no current opponent or its skeleton name
        // differs from the new one.
        if (opponent == null || !opponent.skeleton.Equals(newOpponent.skeleton))
        {
            skeleton.skeletonDataAsset = Resources.Load<SkeletonDataAsset>("Animations/" + newOpponent.skeleton);
        }

        // A null or empty skin falls back to "default". Initialize(true) rebuilds the skeleton so
        // the new initial skin takes effect.
        string skin = "default";
        if (newOpponent.skin != null && newOpponent.skin.Length > 0)
        {
            skin = newOpponent.skin;
        }

        skeleton.initialSkinName = skin;
        skeleton.SetAllDirty();
        skeleton.Initialize(true);
        skeleton.Skeleton.SetToSetupPose();
    }


    public void StopAllAnimations()
    {
        skeleton.AnimationState.ClearTracks();
    }

    public void StartAnimation(string animationName = "Idle")
    {
        skeleton.AnimationState.SetAnimation(0, animationName, true);
    }

}
