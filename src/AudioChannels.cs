/// <summary>
/// Priority values for sounds layered over others, passed to AudioManager.PlaySound.
/// </summary>
public static class AudioChannels
{
	/// <summary>
	/// Crowd cheers played over the current sounds; a normal priority.
	/// </summary>
	public const int CrowdOverlayAudioChannel = 128;
}
