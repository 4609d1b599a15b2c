/*
 * Forwards an orientation-lock setting to a native function linked into the iOS player and ignores
 * the call on other platforms.
 */
using UnityEngine;
using System;

using Random = UnityEngine.Random;

public class DeviceBridge
{
    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern void _SetOrientationLock(bool orientationLock);

    public static void SetOrientationLock(bool orientationLock)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            _SetOrientationLock(orientationLock);
        }
    }
}
