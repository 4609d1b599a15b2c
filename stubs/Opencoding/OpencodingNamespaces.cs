// Stand-in for the debug console's other namespaces the game imports without using anything from
// them (Opencoding.CommandHandlers, the console's built-in commands; Opencoding.Console, the console
// itself): each only has an empty marker.
namespace Opencoding.CommandHandlers
{
	public static class BuiltInCommandsStandIn
	{
	}
}

namespace Opencoding.Console
{
	public static class ConsoleStandIn
	{
	}
}
