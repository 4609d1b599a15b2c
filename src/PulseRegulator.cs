/*
 * Singleton that publishes scaleModifier, a value bouncing linearly between 0 and 1 for
 * PulsatingObject to read. StartScaling sets active and launches UpdateScale, which steps
 * pulseIndex by 0.02 each kUpdateInterval. It reverses direction at each end, so one sweep takes
 * 50 steps, at least about 0.9 seconds.
 */
using UnityEngine;
using System.Collections;

public class PulseRegulator : Singleton<PulseRegulator> {

    public const float kUpdateInterval = 0.018f;

    private float pulseIndex;
    public float scaleModifier;
    public bool active;

    public IEnumerator UpdateScale() {
        var backwards = false;
        Vector3 beginning = Vector3.zero;
        Vector3 end = Vector3.one;
        float lerpDelta = 0.020f;
        while (active) {

            if (backwards) {
                pulseIndex -= lerpDelta;
                if (pulseIndex < 0) {
                    pulseIndex = 0;
                    backwards = false;
                }
            } else {
                pulseIndex += lerpDelta;
                if (pulseIndex > 1) {
                    pulseIndex = 1;
                    backwards = true;
                }
            }

            // A Lerp from the zero vector to the one vector just returns pulseIndex in z.
            scaleModifier = Vector3.Lerp(beginning, end, pulseIndex).z;
            yield return new WaitForSeconds(kUpdateInterval);
        }
    }

    public void StartScaling() {
        active = true;
        StartCoroutine("UpdateScale");
    }

}
