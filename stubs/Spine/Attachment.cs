// Stand-in for Spine's Spine.Attachment: a named image a slot can show.
namespace Spine
{
	public class Attachment
	{
		public string Name { get; private set; }

		public Attachment(string name)
		{
			Name = name;
		}
	}
}
