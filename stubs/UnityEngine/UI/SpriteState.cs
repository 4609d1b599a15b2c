// Stand-in for Unity's UnityEngine.UI.SpriteState: the sprites a selectable swaps to when pressed or disabled.
namespace UnityEngine.UI
{
	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}
}
