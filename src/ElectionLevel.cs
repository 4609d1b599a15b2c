using System;
using UnityEngine;

/// <summary>
/// One row of the election_levels table: an office term to run for, the towns rallied before it
/// and the rewards for winning it. Level 0 is the starting position; the next level is the
/// election being campaigned for.
/// </summary>
public class ElectionLevel
{
	public int level;
	public int stage;
	public int numStages;
	public double voterCount;
	public string name;
	public string backgroundImg;
	public string stageImg;
	public string bannerImg;
	public string podiumImg;
	public string electionLocale;
	public double localeThreshold;
	public string stageItem;
	public float stageItemLocation;
	public double localeCashReward;
	public double localeVoteReward;
	public string opponent;
	public double victoryPrestigeTokenGain;
	public int localeCount;
	public double victoryMultiplierGain;

	public ElectionLevel(int level, int stage, int numStages, double voterCount, string name, string backgroundImg, string stageImg, string bannerImg, string podiumImg, string locale, double localeThreshold, string stageItem, float stageItemLocation, double localeCashReward, double localeVoteReward, string opponent, double victoryPrestigeTokenGain, int localeCount, double victoryMultiplierGain)
	{
		this.level = level;
		this.stage = stage;
		this.numStages = numStages;
		this.voterCount = voterCount;
		this.name = name;
		this.backgroundImg = backgroundImg;
		this.stageImg = stageImg;
		this.bannerImg = bannerImg;
		this.podiumImg = podiumImg;
		this.electionLocale = locale;
		this.localeThreshold = localeThreshold;
		this.stageItem = stageItem;
		this.stageItemLocation = stageItemLocation;
		this.localeCashReward = localeCashReward;
		this.localeVoteReward = localeVoteReward;
		this.opponent = opponent;
		this.victoryPrestigeTokenGain = victoryPrestigeTokenGain;
		this.localeCount = localeCount;
		this.victoryMultiplierGain = victoryMultiplierGain;
	}

	/// <summary>
	/// Votes needed to win this election. Endorsements (such as Cleocatra) lower it through the
	/// constant "election_voter_count_percent" (-0.1 means 10% fewer voters); GameManager
	/// re-reads it when such an item changes.
	/// </summary>
	public double GetVoterCount()
	{
		double modifier = BoostManager.instance.GetConstantValue("election_voter_count_percent", 0);
		return Math.Round(voterCount * Math.Max(0, 1.0 + modifier));
	}

	/// <summary>
	/// Votes needed to finish rallying one town before this election.
	/// </summary>
	public double GetLocaleThreshold()
	{
		return localeThreshold;
	}

	public double GetLocaleCashReward()
	{
		return localeCashReward;
	}

	public double GetLocaleVoteReward()
	{
		return localeVoteReward;
	}
}
