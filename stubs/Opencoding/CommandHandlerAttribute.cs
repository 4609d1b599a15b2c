// Stand-in for the debug console's Opencoding.CommandHandlerSystem.CommandHandlerAttribute: marks a
// method as a console command, named after the method unless Name is given.
using System;

namespace Opencoding.CommandHandlerSystem
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class CommandHandlerAttribute : Attribute
	{
		public string Name { get; set; }
	}
}
