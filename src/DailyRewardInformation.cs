/*
 * Maps a 1-based day onto the stored reward lists via (day - 1) % Count, wrapping past the end.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class DailyRewardInformation : List<List<Boost>>
{
    public List<Boost> RewardsForDay(int day) {
        return this.Get((day - 1) % this.Count);
    }
}
