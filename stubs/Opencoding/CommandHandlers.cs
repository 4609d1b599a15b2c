// Stand-in for the debug console's Opencoding.CommandHandlerSystem.CommandHandlers: the registry of
// console commands. Registering an object adds its [CommandHandler] methods (by Name, or by method
// name); unregistering it removes them. Execute runs a command line - the command's name, then its
// arguments separated by spaces, converted to the method's parameter types (a last string parameter
// takes the rest of the line) - and gives back the method's output or an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Opencoding.CommandHandlerSystem
{
	public static class CommandHandlers
	{
		class Command
		{
			public object target;
			public MethodInfo method;
		}

		const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

		public static void RegisterCommandHandlers(object obj)
		{
			for (Type type = obj.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(Methods | BindingFlags.DeclaredOnly))
				{
					CommandHandlerAttribute attribute = (CommandHandlerAttribute)Attribute.GetCustomAttribute(method, typeof(CommandHandlerAttribute));
					if (attribute == null)
						continue;
					string name = string.IsNullOrEmpty(attribute.Name) ? method.Name : attribute.Name;
					commands[name] = new Command { target = obj, method = method };
				}
			}
		}

		public static void UnregisterCommandHandlers(object obj)
		{
			foreach (string name in new List<string>(commands.Keys))
			{
				if (ReferenceEquals(commands[name].target, obj))
					commands.Remove(name);
			}
		}

		// Runs a console command line; the answer is the command's return value ("" for none) or an
		// error starting with "Error:".
		public static string Execute(string line)
		{
			string[] words = (line ?? "").Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return "Error: no command given";
			Command command;
			if (!commands.TryGetValue(words[0], out command))
				return "Error: unknown command " + words[0];

			ParameterInfo[] parameters = command.method.GetParameters();
			object[] args = new object[parameters.Length];
			int given = words.Length - 1;
			if (given > parameters.Length && (parameters.Length == 0 || parameters[parameters.Length - 1].ParameterType != typeof(string)))
				return "Error: " + words[0] + " takes " + parameters.Length + " argument(s)";
			for (int i = 0; i < parameters.Length; i++)
			{
				ParameterInfo parameter = parameters[i];
				if (i >= given)
				{
					if (!parameter.HasDefaultValue)
						return "Error: " + words[0] + " needs a value for " + parameter.Name;
					args[i] = parameter.DefaultValue;
					continue;
				}
				string text = i == parameters.Length - 1 && parameter.ParameterType == typeof(string)
					? string.Join(" ", words, i + 1, words.Length - i - 1)
					: words[i + 1];
				try
				{
					args[i] = Convert(text, parameter.ParameterType);
				}
				catch (Exception e)
				{
					return "Error: cannot read \"" + text + "\" as " + parameter.ParameterType.Name + " for " + parameter.Name + ": " + e.Message;
				}
			}

			try
			{
				object result = command.method.Invoke(command.method.IsStatic ? null : command.target, args);
				return result == null ? "" : result.ToString();
			}
			catch (TargetInvocationException e)
			{
				Exception inner = e.InnerException ?? e;
				Debug.LogException(inner);
				return "Error: " + inner.GetType().Name + ": " + inner.Message;
			}
		}

		static object Convert(string text, Type type)
		{
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type == typeof(bool))
				return bool.Parse(text);
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
