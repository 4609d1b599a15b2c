/// <summary>
/// One row of the opponents table: the animal running against the cat. Bosses are only met
/// where an election level names them.
/// </summary>
public class Opponent
{
	public string identifier;
	public string skeleton;
	public string skin;
	public string name;
	public bool isBoss;
	public string bio;
	/// <summary>
	/// Resources/Sounds clip played when a boss attacks; null or empty uses the species sound.
	/// </summary>
	public string attackSound;

	public Opponent(string identifier, string skeleton, string skin, string name, bool isBoss, string bio)
	{
		this.identifier = identifier;
		this.skeleton = skeleton;
		this.skin = skin;
		this.name = name;
		this.isBoss = isBoss;
		this.bio = bio;
	}
}
