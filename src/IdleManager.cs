/*
 * Holds per-currency idle multipliers and optional time and reward limits as a singleton. A
 * multiplier lookup falls back to a base value when the currency has no entry. Limit lookups give
 * 0 when no limit was set.
 */
using System.Collections.Generic;
using UnityEngine;

public class IdleManager : Singleton<IdleManager> {

    protected Dictionary<string, double> _timeLimits;
    protected Dictionary<string, double> _rewardLimits;

    public Dictionary<string, double> idleCurrencyMultipliers;

    private static double IDLE_CURRENCY_MULTIPLIER = 0.035;
    public double baseIdleCurrencyMultiplier = IDLE_CURRENCY_MULTIPLIER;
    public string idleCurrencyID = "coin";
    public List<string> idleCurrencyIDs = new List<string>();

    protected override void Awake () {
        // Registers the idle currency with the field-initialised base of 0.035. The constant read
        // in Start changes only the fallback, not this stored entry.
        SetMultiplierForCurrency( idleCurrencyID, baseIdleCurrencyMultiplier );

		_timeLimits = new Dictionary<string, double>();
		_rewardLimits = new Dictionary<string, double>();
    }

    void Start () {
        baseIdleCurrencyMultiplier = BoostManager.instance.GetConstantValue("idle_currency_multiplier", 0f);
        // A missing or zero constant keeps the built-in 0.035.
        if ( baseIdleCurrencyMultiplier == 0 ) {
            baseIdleCurrencyMultiplier = IDLE_CURRENCY_MULTIPLIER;
        }
    }

    void Update () {
    }

    public void SetMultiplierForCurrency (string currency, double multiplier) {
        if ( idleCurrencyMultipliers == null ) {
            idleCurrencyMultipliers = new Dictionary<string,double>();
        }

        // Dictionary.Add throws on a duplicate key, so each currency can be given a multiplier
        // only once.
        idleCurrencyMultipliers.Add( currency, multiplier );
    }
    
    public void SetLimitsForCurrency (string currencyID, double timeLimit, double rewardLimit) {
        // Limits of zero or less are ignored, which leaves any earlier value in place.
        if ( timeLimit > 0 ) {
            this._timeLimits[currencyID] = timeLimit;
        }
        
        if ( rewardLimit > 0 ) {
            this._rewardLimits[currencyID] = rewardLimit;
        }
    }
    
    public double GetMultiplierForCurrency (string currencyID) {
        double multiplier = 0f;

        // Currencies without an entry use the base multiplier as it stands after Start.
        if ( ! this.idleCurrencyMultipliers.TryGetValue(currencyID, out multiplier) ) {
            multiplier = this.baseIdleCurrencyMultiplier;
        }

        return multiplier ;
    }

	public double GetRewardLimitForCurrency (string currencyID) {

		double limit = 0;
		this._rewardLimits.TryGetValue( currencyID, out limit );

		return limit;
	}

	public double GetTimeLimitForCurrency (string currencyID) {
		double limit = 0;
		this._timeLimits.TryGetValue( currencyID, out limit );
		
		return limit;
	}
}
