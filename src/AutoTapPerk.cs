/// <summary>
/// This perk asks PerkManager to auto-tap for a set duration. The tap interval is one second
/// divided by timesPerSecond, so 4 taps per second gives 0.25 seconds. The fullAuto flag is passed
/// straight through.
/// </summary>
public class AutoTapPerk : Perk
{
    double duration;
    int timesPerSecond;
    bool fullAuto;

    public bool pause;

    public AutoTapPerk(string identifier, string displayName, string iconName, string details, string costCurrency, double costAmount, int timesPerSecond, double duration, bool fullAuto)
        : base(identifier, displayName, iconName, details, costCurrency, costAmount)
    {
        this.timesPerSecond = timesPerSecond;
        this.duration = duration;
        this.fullAuto = fullAuto;
    }

    override public void PerformPerk()
    {
        Singleton<PerkManager>.instance.PerformAutoTap(duration, 1.0f / timesPerSecond, fullAuto, true);
    }
}
