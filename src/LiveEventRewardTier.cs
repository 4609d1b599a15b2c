/*
 * Parses one reward tier of a live event from a dictionary with short keys holding a name, minimum
 * and maximum rank, and a JSON object mapping currency names to amounts. Every key is optional,
 * and absent ones leave a null name, zero ranks or null rewards.
 */
using System;
using System.Collections.Generic;
using PlayFab;

public class LiveEventRewardTier
{
	public const string kName = "n";
	public const string kMinRank = "m";
	public const string kMaxRank = "x";
	public const string kRewards = "r";

	public string name;
	public int minRank;
	public int maxRank;
	public Dictionary<string, double> rewards;

	public LiveEventRewardTier(IDictionary<string, object> rewardTierDict)
	{
		object tempObj;
		if (rewardTierDict.TryGetValue(kName, out tempObj))
		{
			name = tempObj as string;
		}

		if (rewardTierDict.TryGetValue(kMinRank, out tempObj))
		{
			// Convert.ToInt32 accepts the numeric types a JSON parser may produce, such as long or
			// double.
			minRank = Convert.ToInt32(tempObj);
		}

		if (rewardTierDict.TryGetValue(kMaxRank, out tempObj))
		{
			maxRank = Convert.ToInt32(tempObj);
		}

		if (rewardTierDict.TryGetValue(kRewards, out tempObj))
		{
			// The rewards value has to be a JsonObject for its keys to be read.
			var rewardObj = tempObj as JsonObject;
			rewards = new Dictionary<string, double>();
			var keys = new List<string>(rewardObj.Keys);
			for (int i = 0; i < keys.Count; ++i)
			{
				var currencyName = keys[i];
				rewards[currencyName] = Convert.ToDouble(rewardObj[currencyName]);
			}
		}
	}
}
