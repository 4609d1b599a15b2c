// Stand-in for the Supersonic ad SDK's SupersonicConfig: SDK settings (client-side offerwall credit
// callbacks); kept, nothing else.
public class SupersonicConfig
{
	static readonly SupersonicConfig instance = new SupersonicConfig();

	public static SupersonicConfig Instance
	{
		get { return instance; }
	}

	public bool clientSideCallbacks { get; private set; }

	public void setClientSideCallbacks(bool status)
	{
		clientSideCallbacks = status;
	}
}
