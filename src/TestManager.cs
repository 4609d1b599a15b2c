/*
 * A MonoBehaviour that runs one TimeWarp check on Start and logs the result. It loads one passive
 * task producing "votes" and one active task into TaskManager, sets the passive's state, and loads
 * one indefinite and two finite boosts into BoostManager. It then warps 55 seconds and compares
 * the coin and votes inventories against fixed expected values, logging SUCCESS or FAIL for each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TestManager : MonoBehaviour 
{
	void Start () 
	{
		Debug.Log("====== Running Test Manager ======");
		TestTimeWarp();
	}
	
	void Update () 
	{
		
	}

	private void TestTimeWarp()
	{
		List<PassiveTask> passiveTasks = new List<PassiveTask>();
		PassiveTask passive = new PassiveTask("voteTestTask1", "Vote Test Task 1", 25, 0, 10, 1, 1.15, "votes", "coin", string.Empty, string.Empty);
		passiveTasks.Add(passive);

		List<ActiveTask> activeTasks = new List<ActiveTask>();
		activeTasks.Add(new ActiveTask("active", "active", 10, 10, 10, 1, 1.15));

		TaskManager.instance.LoadTestData (activeTasks, passiveTasks);

		// Sets the passive to level 1 with 5 seconds left. If the task counts as owned, it is
		// activated and added to ownedPassives, which TimeWarp iterates.
		TaskManager.instance.SetStateOfTask ("voteTestTask1", 1, 5);

		List<Boost> savedBoosts = new List<Boost> ();
		
		IndefiniteBoost indefiniteBoost = new IndefiniteBoost(0.1);
		savedBoosts.Add (indefiniteBoost);

		FiniteBoost finiteBoost = new FiniteBoost(2, "votes", 20, false);
		FiniteBoost multipleBoost = new FiniteBoost(-1, "votes", 30, false);
		
		savedBoosts.Add (finiteBoost);
		savedBoosts.Add (multipleBoost);

		BoostManager.instance.LoadSavedBoosts (savedBoosts);

		// Uses the defaults, so task timers and boost durations are advanced and currency is
		// granted to the inventory.
		TaskManager.instance.TimeWarp (55);

		double coin = InventoryManager.instance.InventoryOfItem ("coin");
		double expectedCoin = 0;

		// Compares within a tolerance of 0.001, since the amounts are doubles built from
		// multiplied floats.
		if (Math.Abs(coin-expectedCoin) < 0.001)
		{
			Debug.Log("TestTimeWarp() - coin - SUCCESS!");
		}
		else
		{
			Debug.Log("TestTimeWarp() - coin - FAIL! Expected: " + expectedCoin + " Got: " + coin);
		}

		double votes = InventoryManager.instance.InventoryOfItem ("votes");
		double expectedVotes = 190;

		if (Math.Abs(votes-expectedVotes) < 0.001)
		{
			Debug.Log("TestTimeWarp() - votes - SUCCESS!");
		}
		else
		{
			Debug.Log("TestTimeWarp() - votes - FAIL! Expected: " + expectedVotes + " Got: " + votes);
		}
	}
	
}
