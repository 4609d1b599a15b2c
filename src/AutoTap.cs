using System;

public class AutoTap {

	public float tapMultiplier = 1;
	public bool fullAuto;
	public bool stackable;
	public double duration;
	public float tapRate;
	public string animationType;
	public const float MaxAutoTapRate = 0.1f;
	
	public AutoTap(double duration, float baseTapRate, bool fullAuto = true) {
		SetRate(baseTapRate);
		this.duration = duration;
		this.fullAuto = fullAuto;
	}
	
	/// <summary>
	/// The tap interval is never shorter than 0.1s. tapMultiplier is tapRate / baseTapRate, which
	/// is 1 for any base rate of 0.1 or more, so faster rates keep their taps per second.
	/// </summary>
	public void SetRate(float baseTapRate)
	{
		float adjTapRate = Math.Max(MaxAutoTapRate, baseTapRate);
		tapRate = adjTapRate;
		tapMultiplier = adjTapRate / baseTapRate;
	}

}
