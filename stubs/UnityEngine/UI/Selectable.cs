// Stand-in for Unity's UnityEngine.UI.Selectable: a UI control that can be made non-interactable;
// its image is the Image it tints: unless set, the one on its own object, which a control in a scene always carries
// (one is added when a blank object has none).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;

		public SpriteState spriteState;

		Image _image;

		public Image image
		{
			get
			{
				if (_image == null)
					_image = GetComponent<Image>();
				if (_image == null)
					_image = gameObject.AddComponent<Image>();
				return _image;
			}
			set { _image = value; }
		}
	}
}
