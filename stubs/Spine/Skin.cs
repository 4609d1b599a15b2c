// Stand-in for Spine's Spine.Skin: a named set of attachments a skeleton wears.
namespace Spine
{
	public class Skin
	{
		public string Name { get; private set; }

		public Skin(string name)
		{
			Name = name;
		}
	}
}
