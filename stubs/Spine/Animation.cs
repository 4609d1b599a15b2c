// Stand-in for Spine's Spine.Animation: a named animation; with no skeleton files here every
// animation lasts a plain 1 second.
namespace Spine
{
	public class Animation
	{
		public const float PlainDuration = 1f;

		public string Name { get; private set; }
		public float Duration { get; private set; }

		public Animation(string name, float duration)
		{
			Name = name;
			Duration = duration;
		}
	}
}
