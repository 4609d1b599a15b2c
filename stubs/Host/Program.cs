// The stand-in host's start: boots the game, then runs one command a line from standard input until quit or the end
// of input (which quits the app as a player leaving it would).
public static class Program
{
	public static int Main(string[] args)
	{
		GameHost host = new GameHost();
		host.Boot();
		string line;
		while (!host.Quitting && (line = System.Console.In.ReadLine()) != null)
			host.Execute(line);
		if (!host.Quitting)
			host.Execute("quit");
		return 0;
	}
}
