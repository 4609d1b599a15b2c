/*
 * Makes a GameObject throb between minScale and maxScale times its resting scale. The timing comes
 * from the shared PulseRegulator's oscillating value rather than a timer of its own, so every
 * pulsing object reads the same phase. StartPulsing captures the current scale, starts the
 * regulator if it is not active, and runs the Pulse coroutine. StopPulsing ends the coroutine and
 * restores the captured scale.
 */
using UnityEngine;
using System.Collections;

public class PulsatingObject : MonoBehaviour {

    protected Vector3 startingScale;
    public float minScale = 1.000f;
    public float maxScale = 1.060f;

    public bool Pulsing {
        get;
        protected set;
    }

    void Awake() {
        startingScale = this.gameObject.transform.localScale;
    }

	void Start () {
	
	}
	
	void Update () {
	
	}

    public void StartPulsing() {
        startingScale = this.gameObject.transform.localScale;
        if (!Singleton<PulseRegulator>.instance.active) {
            Singleton<PulseRegulator>.instance.StartScaling();
        }
        this.Pulsing = true;
        StartCoroutine("Pulse");
    }

    public void StopPulsing() {
        this.Pulsing = false;
        StopCoroutine("Pulse");
        this.transform.localScale = startingScale;
    }

    public IEnumerator Pulse() {
        Vector3 minScaleV = startingScale * minScale;
        Vector3 maxScaleV = startingScale * maxScale;
        PulseRegulator regulator = Singleton<PulseRegulator>.instance;

        while(Pulsing) {

            float mod = regulator.scaleModifier;

            // mod runs from 0 to 1; for example, mod 0.5 with the default limits gives 1.03 times
            // the starting scale.
            Vector3 scaleV = Vector3.Lerp(minScaleV, maxScaleV, mod);

            gameObject.transform.localScale = scaleV;

            yield return new WaitForSeconds(PulseRegulator.kUpdateInterval);
        }

        this.transform.localScale = startingScale;
    }

}
