// Stand-in for Spine's Spine.SkeletonData: the data of one skeleton. No skeleton files are read
// here, so every animation asked for exists, with the plain duration.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

		public string Name { get; private set; }

		public SkeletonData(string name)
		{
			Name = name;
		}

		public Animation FindAnimation(string animationName)
		{
			if (animationName == null)
				return null;
			Animation animation;
			if (!animations.TryGetValue(animationName, out animation))
			{
				animation = new Animation(animationName, Animation.PlainDuration);
				animations[animationName] = animation;
			}
			return animation;
		}
	}
}
