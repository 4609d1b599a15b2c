/*
 * Opponent display like OpponentCell, but it loads from Animations/Opponents. Its StartAnimation
 * clears the tracks and resets the pose before looping the new animation.
 */
using UnityEngine;
using Spine.Unity;

public class OpponentObject : MonoBehaviour {
	public Opponent opponent;
	public SkeletonGraphic skeleton;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetOpponent(Opponent newOpponent) {
		// The data is reloaded only when no opponent is set or the skeleton name changes. A null
		// or empty skin falls back to "default".
		if (opponent == null || !opponent.skeleton.Equals(newOpponent.skeleton)) {
			skeleton.skeletonDataAsset = Resources.Load<SkeletonDataAsset> ("Animations/Opponents/"+newOpponent.skeleton);
		}
		
		string skin = "default";
		if (newOpponent.skin != null && newOpponent.skin.Length > 0) {
			skin = newOpponent.skin;
		}
		
		skeleton.initialSkinName = skin;
        skeleton.SetAllDirty();
        skeleton.Initialize(true);
		skeleton.Skeleton.SetToSetupPose();
	}


	public void StopAllAnimations(){
		skeleton.AnimationState.ClearTracks ();
	}

	public void StartAnimation(string animationName = "Idle") {
        // Clearing the tracks and returning to the setup pose first stops bone state left by the
        // previous animation from carrying into the new one.
        skeleton.AnimationState.ClearTracks();
        skeleton.SetAllDirty();
        skeleton.Skeleton.SetToSetupPose();
        skeleton.AnimationState.SetAnimation (0, animationName, true);
	}
		
}
