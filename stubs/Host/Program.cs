// The stand-in host's start: boots the game (or, given component type names, a scene holding only those), then runs
// one command a line from standard input until quit or the end of input (which quits the app as a player leaving it
// would). A component type that is not there ends it at once.
public static class Program
{
	public static int Main(string[] args)
	{
		GameHost host = new GameHost();
		if (!host.Boot(args) && args.Length > 0)
			return 1;
		string line;
		while (!host.Quitting && (line = System.Console.In.ReadLine()) != null)
			host.Execute(line);
		if (!host.Quitting)
			host.Execute("quit");
		return 0;
	}
}
