// Stand-in for the Supersonic ad SDK's SupersonicPlacement: the placement a rewarded video was shown
// for and the reward it gives.
public class SupersonicPlacement
{
	readonly string placementName;
	readonly string rewardName;
	readonly int rewardAmount;

	public SupersonicPlacement(string placementName, string rewardName, int rewardAmount)
	{
		this.placementName = placementName;
		this.rewardName = rewardName;
		this.rewardAmount = rewardAmount;
	}

	public string getPlacementName()
	{
		return placementName;
	}

	public string getRewardName()
	{
		return rewardName;
	}

	public int getRewardAmount()
	{
		return rewardAmount;
	}
}
