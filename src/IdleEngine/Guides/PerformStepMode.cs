namespace IdleEngine.Guides
{
	/// <summary>
	/// What a guide last did with a step. Unstarted must stay first: it is the default of a new
	/// guide, and GuideStart only shows a step from that state.
	/// </summary>
	public enum PerformStepMode
	{
		Unstarted,
		Construct,
		Teardown
	}
}
