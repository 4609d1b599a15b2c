// Stand-in for Unity's UnityEngine.UI.MaskableGraphic: a graphic a mask can clip; no masking is done here.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}
