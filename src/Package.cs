/*
 * A store package holds display data, costs, store product IDs and yield tables. Packages order by
 * Sort. Purchase counts live in AchievementManager records named "package-" plus the Identifier.
 * An expiration is either an absolute date or seconds after the install date.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Package : IComparable<Package>
{
    /// <summary>
    /// When set, this absolute expiration takes precedence over relativeExpiration.
    /// </summary>
    private DateTime? expires;
    /// <summary>
    /// This is the number of seconds after installDate, where 0 or less means no relative
    /// expiration.
    /// </summary>
    private double relativeExpiration;

    /// <summary>
    /// This constructor leaves every property unset, including the three yield dictionaries, which
    /// stay null.
    /// </summary>
    public Package() { }

    public Package(
        string category, 
        string subcategory, 
        string identifier, 
        string displayName, 
        string details, 
        string iconName, 
        string costCurrency, 
        double costAmount, 
        long revenue,
        string iosIAPIdentifier, 
        string iosTrackingIdentifier, 
        string gpIAPIdentifier,
        string gpTrackingIdentifier,
        int sort,
        string sashText,
        string specialType,
        string bonusText,
        bool recommended,
        bool nonconsumable)
    {
        this.Category = category;
        this.Subcategory = subcategory;
        this.Identifier = identifier;
        this.DisplayName = displayName;
        this.Details = details;
        this.IconName = iconName;
        this.CostCurrency = costCurrency;
        this.CostAmount = costAmount;
        this.Revenue = revenue;
        this.iosIAPIdentifier = iosIAPIdentifier;
        this.iosTrackingIdentifier = iosTrackingIdentifier;
        this.gpIAPIdentifier = gpIAPIdentifier;
        this.gpTrackingIdentifier = gpTrackingIdentifier;
        this.Sort = sort;
        this.SashText = sashText;
        this.SpecialType = specialType;
        this.Recommended = recommended;
        this.BonusText = bonusText;
        this.Nonconsumable = nonconsumable;
        // The yield tables start empty; nothing in this class adds entries.
        this.Yield = new Dictionary<string, double>();
        this.YieldImages = new Dictionary<string, string>();
        this.YieldDescriptions = new Dictionary<string, string>();
    }

    public string Category { get; protected set; }

    public string Subcategory { get; protected set; }

    public string Identifier { get; protected set; }

    public string DisplayName { get; protected set; }

    public string Details { get; protected set; }

    public string IconName { get; protected set; }

    public string CostCurrency { get; protected set; }

    public double CostAmount { get; protected set; }

    public long Revenue { get; protected set; }

    public string iosIAPIdentifier { get; protected set; }

    public string iosTrackingIdentifier { get; protected set; }

    public string gpIAPIdentifier { get; protected set; }

    public string gpTrackingIdentifier { get; protected set; }

    public Dictionary<string, double> Yield { get; protected set; }

    public Dictionary<string, string> YieldImages { get; protected set; }

    public Dictionary<string, string> YieldDescriptions { get; protected set; }

    public int Sort { get; protected set; }

    public string SashText { get; protected set; }

    public string SpecialType { get; protected set; }

    public string BonusText { get; protected set; }

    public bool Recommended { get; protected set; }

    public bool Nonconsumable { get; protected set; }

    public override string ToString()
    {
        // For example, Identifier "gems" with Yield {gem: 100} gives "Package: gems, Yield:{gem:
        // 100,}", with the trailing comma kept.
        string representation = "Package: " + this.Identifier + ", Yield:{";

        foreach(var kvp in this.Yield)
        {
            representation += (kvp.Key + ": " + kvp.Value + ",");
        }

        representation += "}";
        return representation;
    }

    public int CompareTo(Package package)
    {
        // Lower Sort values come first when a list of packages is sorted.
        return this.Sort.CompareTo(package.Sort);
    }

    public bool IsIAP()
    {
        // && binds tighter than ||. The result is true on iPhone or OSX with a non-empty iOS
        // product ID, or on Android with a non-empty Google Play ID, and false on any other
        // platform.
        return (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) && (this.iosIAPIdentifier != null && this.iosIAPIdentifier.Length > 0) ||
                  Application.platform == RuntimePlatform.Android && (this.gpIAPIdentifier != null && this.gpIAPIdentifier.Length > 0);
    }

    public double GetTimesPurchased()
    {
        return Singleton<AchievementManager>.instance.GetRecord("package-" + this.Identifier);
    }
    
    public double UpdateTimesPurchased()
    {
        // This adds 1 to the purchase record and returns what UpdateRecord returns.
        return Singleton<AchievementManager>.instance.UpdateRecord("package-" + this.Identifier, 1);
    }

    public void SetExpiration(DateTime expiration)
    {
        this.expires = expiration;
    }

    public void SetExpiration(double expiration)
    {
        this.relativeExpiration = expiration;
    }

    public bool HasExpiration()
    {
        return this.expires.HasValue || this.relativeExpiration > 0;
    }

    public DateTime Expiration()
    {
        if(this.expires.HasValue)
        { return this.expires.Value; }
            
        // For example, 86400 gives one day after installDate. With neither expiration set, this
        // returns installDate itself.
        return Singleton<AchievementManager>.instance.installDate.AddSeconds(this.relativeExpiration);
    }
}
