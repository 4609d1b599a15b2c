// Stand-in for Spine's Spine.AnimationStateData: links an animation state to its skeleton data.
namespace Spine
{
	public class AnimationStateData
	{
		public SkeletonData SkeletonData { get; private set; }

		public AnimationStateData(SkeletonData skeletonData)
		{
			SkeletonData = skeletonData;
		}
	}
}
