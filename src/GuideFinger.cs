/*
 * Animates a tutorial hand every frame from Time.time. ShouldPoint moves the burst image between
 * 20 units below its origin and the origin itself. ShouldTap alternates between the plain finger
 * and the tap and burst images.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuideFinger : MonoBehaviour {
	public Image FingerImage;
	public Image TapImage;
	public Image BurstImage;

	public bool ShouldTap = false;
	public bool ShouldPoint = false;

	private void Start () {
	}

	private void Update()
	{
		if (ShouldPoint) {
			Vector3 start = new Vector3 (0, -20, 0);
			Vector3 end = Vector3.zero;

			// v is the phase within a 1.2 s cycle, and t ramps from 0 to 1 again in each half. At
			// 0.9 s, v is 0.75 and t is 0.5, so the image is halfway back down.
			float v = Mathf.Repeat (Time.time, 1.2f) / 1.2f;

			float t = Mathf.Repeat(v, 0.5f) * 2;

			if (v < 0.5f) {
				BurstImage.transform.localPosition = Vector3.Slerp (start, end, t);
			} else {
				BurstImage.transform.localPosition = Vector3.Slerp (end, start, t);
			}
		} else {
			BurstImage.transform.localPosition = Vector3.zero;
		}

		if (ShouldTap) {
			float t = Mathf.Repeat (Time.time, 0.8f) / 0.8f;

			// Within each 0.8 s cycle, the tap pose shows for phases 0.15 to 0.3 and 0.45 to 0.6,
			// which gives a double tap.
			if (t < 0.15f || (t > 0.3f && t < 0.45f) || t > 0.6f) {
				FingerImage.enabled = true;
				TapImage.enabled = false;
				BurstImage.enabled = false;
			} else {
				FingerImage.enabled = false;
				TapImage.enabled = true;
				BurstImage.enabled = true;
			}
		} else {
			FingerImage.enabled = true;
			TapImage.enabled = false;
			BurstImage.enabled = false;
		}
	}
}
