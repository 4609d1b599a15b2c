/// <summary>
/// Priorities passed to AudioManager.PlaySound, as Unity's AudioSource.priority: 0 is the most
/// important, 256 the least.
/// </summary>
public static class AudioPriority
{
	public const int General = 128;
}
