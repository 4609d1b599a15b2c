// Stand-in for Spine's Spine.Slot: a named place on a skeleton that shows one attachment (or none)
// in a tint colour. The setup pose is white with no attachment.
namespace Spine
{
	public class Slot
	{
		public string Name { get; private set; }
		public Attachment Attachment { get; set; }
		public float r = 1f, g = 1f, b = 1f, a = 1f;

		public Slot(string name)
		{
			Name = name;
		}

		public void SetColor(UnityEngine.Color color)
		{
			r = color.r;
			g = color.g;
			b = color.b;
			a = color.a;
		}

		public void SetToSetupPose()
		{
			r = g = b = a = 1f;
			Attachment = null;
		}
	}
}
