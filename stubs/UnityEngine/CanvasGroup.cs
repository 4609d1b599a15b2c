// Stand-in for Unity's UnityEngine.CanvasGroup: holds the alpha and interactable flag of a UI subtree.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		float _alpha = 1f;

		public float alpha
		{
			get { return _alpha; }
			set { _alpha = Mathf.Clamp01(value); }
		}

		public bool interactable = true;
	}
}
