// Part of the GoKit stand-in: the hidden component whose Update advances Go's tweens each frame.
using UnityEngine;

public class GoKitDriver : MonoBehaviour
{
	void Update()
	{
		Go.update(Time.deltaTime);
	}
}
