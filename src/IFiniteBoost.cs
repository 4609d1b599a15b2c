/// <summary>
/// A boost that runs for a time: its full duration and the time it has left.
/// </summary>
public interface IFiniteBoost
{
	float GetDuration();

	void SetDuration(float duration);

	float GetCurrentDuration();
}
