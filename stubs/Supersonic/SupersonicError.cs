// Stand-in for the Supersonic ad SDK's SupersonicError: an error code and its description.
public class SupersonicError
{
	readonly int code;
	readonly string description;

	public int getErrorCode()
	{
		return code;
	}

	public string getDescription()
	{
		return description;
	}
}
