// Stand-in for Spine's Spine.Unity.SkeletonGraphic: a Spine character drawn in the UI (nothing is
// drawn here). Initialize builds its Skeleton (wearing initialSkinName) and AnimationState (playing
// startingAnimation, if any) from its skeleton data asset; that happens in Awake, or when either is
// first asked for. Each frame the animation state advances with game time times timeScale.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName = "default";
		public string startingAnimation;
		public bool startingLoop;
		public float timeScale = 1f;

		[NonSerialized]
		Skeleton skeleton;
		[NonSerialized]
		AnimationState state;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		// Builds the skeleton and animation state again when overwrite is set, else only once.
		public void Initialize(bool overwrite)
		{
			if (skeleton != null && !overwrite)
				return;
			// Without an asset the character still gets a blank skeleton, so its state can be read.
			SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData("");
			skeleton = new Skeleton(data);
			if (!string.IsNullOrEmpty(initialSkinName))
				skeleton.SetSkin(initialSkinName);
			state = new AnimationState(new AnimationStateData(data));
			if (!string.IsNullOrEmpty(startingAnimation))
				state.SetAnimation(0, startingAnimation, startingLoop);
		}

		void Awake()
		{
			Initialize(false);
		}

		void Update()
		{
			if (state != null)
				state.Update(Time.deltaTime * timeScale);
		}
	}
}
