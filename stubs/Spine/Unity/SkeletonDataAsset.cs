// Stand-in for Spine's Spine.Unity.SkeletonDataAsset: a skeleton asset (loaded from Resources as a
// blank placeholder named after its path); its skeleton data is made on first use.
using System;

namespace Spine.Unity
{
	public class SkeletonDataAsset : UnityEngine.Object
	{
		[NonSerialized]
		SkeletonData skeletonData;

		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (skeletonData == null)
				skeletonData = new SkeletonData(name);
			return skeletonData;
		}
	}
}
