/*
 * Spins a sparkle image while enabled, keeping its children upright, and hides and resets it when
 * stopped.
 */
using UnityEngine;
using UnityEngine.UI;

public class Sparkle : MonoBehaviour {
	private Image image;
	public float rate = 2;
	bool animationEnabled = false;
	Transform trans;

	void Awake() {
		image = GetComponent<Image>();
	}

	// Use this for initialization
	void Start () {
		trans = transform;
	}
	
	// Update is called once per frame
	void Update () {
		if (animationEnabled) {
			// Adds 360 degrees per rate seconds: rate 2 turns 180 degrees a second, wrapped into 0
			// to 360.
			trans.localRotation = Quaternion.Euler(0, 0, (trans.localRotation.eulerAngles.z + Time.deltaTime / rate * 360) % 360);
			for (var i = 0; i < trans.childCount; i++) {
				Transform child = trans.GetChild(i);
				// Each child gets the opposite angle, cancelling the parent's spin so children
				// appear unrotated.
				child.localRotation = Quaternion.Euler(0, 0, -trans.localRotation.eulerAngles.z);
			}
		}
	}

	public void StartSparkle() {
		image.enabled = true;
		animationEnabled = true;
	}

	public void StopSparkle() {
		animationEnabled = false;
		// Zeroes parent and children so the next start begins upright.
		trans.localRotation = Quaternion.Euler(0, 0, 0);
		for (var i = 0; i < trans.childCount; i++) {
			Transform child = trans.GetChild(i);
			child.localRotation = Quaternion.Euler(0, 0, 0);
		}

		image.enabled = false;
	}

	public bool IsSparkling() {
		return animationEnabled;
	}
}
