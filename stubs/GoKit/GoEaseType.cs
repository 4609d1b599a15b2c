// Stand-in for GoKit's GoEaseType: the easing curves the game's tweens ask for.
public enum GoEaseType
{
	Linear,
	SineIn,
	SineOut,
	SineInOut,
	QuadInOut,
	ElasticIn
}
