using UnityEngine;
using UnityEngine.Events;

public class ShakeDetection : MonoBehaviour {

	public UnityEvent OnShake;

	/// <summary>
	/// Assumed sampling period of 60 Hz used to size the filter.
	/// </summary>
	private float accelerometerUpdateInterval = 1.0f / 60.0f;

	// the Low-Pass Filter
	private float lowPassKernelWidthInSeconds = 1;
	private float lowPassFilterFactor;
	private Vector3 lowPassValue = Vector3.zero;

	// current Accelerometer value
	private Vector3 acceleration;

	// the delta vector
	private Vector3 deltaAcceleration;

	// shake detection threshold
	private float shakeDetectionThreshold = 2.0f;

	void Start () {
		// 1/60 over a 1 s kernel gives a Lerp factor of about 0.0167 per frame, a slow moving
		// average.
		lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
		// Squared once so it can be compared with sqrMagnitude; a threshold of 2 becomes 4.
		shakeDetectionThreshold *= shakeDetectionThreshold;
		lowPassValue = Input.acceleration;
	}

	void Update () {
		acceleration = Input.acceleration;
		lowPassValue = Vector3.Lerp (lowPassValue, acceleration, lowPassFilterFactor);
		deltaAcceleration = acceleration - lowPassValue;

		// if the delta vector is greater than the threshold, then you can assume that the device
		//		has been shaked.
		if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold) {
			// Fires every frame the delta stays over the threshold, so one shake can raise several
			// events.
			OnShake.Invoke();
		}
	}
}
