// Stand-in for GoKit's GoTweenState: whether a tween is running, paused, finished or destroyed.
public enum GoTweenState
{
	Running,
	Paused,
	Complete,
	Destroyed
}
