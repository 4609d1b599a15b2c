// The stand-in host: does the Unity player's part. It registers the scenes, prefab templates and start-inactive fields,
// boots the game from LoadingScene (or a scene of its own holding only the components named), then runs the commands
// a player or test gives (wait, call, get, set, list, add, key, shake, console, quit).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

public class GameHost
{
	// Game time the boot may take before it is given up.
	public const double BootSeconds = 120;
	// After the game is loaded, how long the loading screen may take to lift.
	const double CurtainSeconds = 10;

	const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

	// Set once the app has quit (the quit command, the end of input, or the game calling Application.Quit).
	public bool Quitting { get; private set; }

	// Registers scenes, prefabs and start-inactive fields, loads LoadingScene and runs frames until the game reports
	// loaded and CatClicker is up. Prints "ready" and returns true then. Given component type names, it loads a scene
	// holding only those instead (a self-test, as a developer runs it in the editor) and runs its first frames.
	public bool Boot(params string[] components)
	{
		Player.Reset();
		Quitting = false;
		SceneSetup.Register();
		if (components.Length > 0)
		{
			List<Type> types;
			try
			{
				types = new List<string>(components).ConvertAll(ComponentType);
			}
			catch (CommandError e)
			{
				Print("boot failed: " + e.Message);
				return false;
			}
			// The test scene is built in code, with each named component type on a new object of
			// its own, where a Unity player would load a scene stored in the build.
			Player.RegisterScene("TestScene", () => types.ForEach(t => new GameObject(t.Name).AddComponent(t)));
			SceneManager.LoadScene("TestScene");
			Wait(0.1);
			Print("ready");
			return true;
		}
		SceneManager.LoadScene("LoadingScene");
		// The boot gives up after this many frames, where a Unity player would keep running frames
		// however long loading takes.
		int cap = Frames(BootSeconds);
		int frame = 0;
		for (; frame < cap && !Quitting && LoadingPrompt() == null && !(GameLoaded() && SceneManager.GetSceneByName("CatClicker").isLoaded); frame++)
			RunFrame();
		if (LoadingPrompt() != null)
		{
			// The player answers with a command (call LoadingScreen.AcceptButtonPressed, ...), then waits.
			Print("waiting: the loading screen asks: " + LoadingPrompt());
			return false;
		}
		if (!GameLoaded() || !SceneManager.GetSceneByName("CatClicker").isLoaded)
		{
			Print("boot failed: the game did not report loaded with CatClicker up within " + BootSeconds + " s");
			return false;
		}
		int curtain = Frames(CurtainSeconds);
		for (int i = 0; i < curtain && !Quitting && SceneManager.GetSceneByName("LoadingScene").isLoaded; i++)
			RunFrame();
		Print("ready");
		return true;
	}

	// The text of the question the loading screen shows (its error panel or its dialog), or null.
	static string LoadingPrompt()
	{
		foreach (LoadingScreen screen in Player.LiveComponents(typeof(LoadingScreen)))
		{
			if (screen.errorPanel != null && screen.errorPanel.activeInHierarchy)
				return screen.errorText.text;
			if (screen.dialog != null && screen.dialog.activeInHierarchy)
				return screen.dialogLabel.text;
		}
		return null;
	}

	// GameManager's own (private) flag, set once every system is loaded.
	static bool GameLoaded()
	{
		FieldInfo started = typeof(GameManager).GetField("started", BindingFlags.Instance | BindingFlags.NonPublic);
		foreach (Object o in Player.LiveComponents(typeof(GameManager)))
			if ((bool)started.GetValue(o))
				return true;
		return false;
	}

	static int Frames(double seconds)
	{
		// Seconds become frames at a fixed 30 a second, rounded up. The small tolerance keeps 0.1
		// × 30, which comes out a hair above 3 in floating point, at 3 frames, and 120 s gives
		// 3600. A Unity player instead runs as many frames as its frame rate settings and the
		// device allow.
		return Math.Max(0, (int)Math.Ceiling(seconds * 30 - 1e-6));
	}

	void RunFrame()
	{
		if (Quitting)
			return;
		Player.Frame();
		if (Player.QuitRequested)
			Quit();
	}

	public void Wait(double seconds)
	{
		int frames = Frames(seconds);
		for (int i = 0; i < frames && !Quitting; i++)
			RunFrame();
	}

	void Quit()
	{
		if (Quitting)
			return;
		Quitting = true;
		Player.Quit();
	}

	static string Print(string text)
	{
		Console.Out.WriteLine(text);
		return text;
	}

	// Runs one command line; returns what it printed ("" when it prints nothing).
	public string Execute(string commandLine)
	{
		List<string> words = Split(commandLine ?? "");
		if (words.Count == 0)
			return "";
		string command = words[0].ToLowerInvariant();
		List<string> args = words.GetRange(1, words.Count - 1);
		try
		{
			string output = Run(command, args, commandLine);
			if (!string.IsNullOrEmpty(output))
				Print(output);
			return output ?? "";
		}
		catch (CommandError e)
		{
			return Print("error: " + e.Message);
		}
	}

	class CommandError : Exception
	{
		public CommandError(string message) : base(message) { }
	}

	string Run(string command, List<string> args, string line)
	{
		switch (command)
		{
			case "wait":
				Need(args, 1, "wait SECONDS");
				Wait(ToDouble(args[0]));
				return "";
			case "call":
				Need(args, 1, "call TYPE[#N].METHOD [ARG ...]");
				return Call(args[0], args.GetRange(1, args.Count - 1));
			case "get":
				Need(args, 1, "get TYPE[#N].MEMBER[.MEMBER ...]");
				return Get(args[0]);
			case "set":
				Need(args, 2, "set TYPE[#N].MEMBER[.MEMBER ...] VALUE");
				Set(args[0], string.Join(" ", args.GetRange(1, args.Count - 1)));
				return "";
			case "list":
				Need(args, 1, "list TYPE");
				return List(args[0]);
			case "add":
				Need(args, 1, "add TYPE");
				return Add(args[0]);
			case "key":
				Need(args, 1, "key NAME");
				KeyCode key;
				if (!Enum.TryParse(args[0], true, out key))
					throw new CommandError("no key named " + args[0]);
				// The key press comes from this command through Player.KeyDown, where a Unity
				// player would read it from the keyboard.
				Player.KeyDown(key);
				return "";
			case "shake":
				Player.Shake();
				return "";
			case "console":
				Need(args, 1, "console COMMAND");
				return Opencoding.CommandHandlerSystem.CommandHandlers.Execute(AfterFirstWord(line));
			case "quit":
				Quit();
				return "";
			default:
				throw new CommandError("unknown command " + command);
		}
	}

	static string AfterFirstWord(string line)
	{
		string rest = line.Trim();
		int blank = 0;
		while (blank < rest.Length && !char.IsWhiteSpace(rest[blank]))
			blank++;
		return rest.Substring(blank).Trim();
	}

	static void Need(List<string> args, int count, string usage)
	{
		if (args.Count < count)
			throw new CommandError("usage: " + usage);
	}

	// Words split on blanks; "double quotes" keep blanks in one word.
	static List<string> Split(string line)
	{
		List<string> words = new List<string>();
		StringBuilder word = new StringBuilder();
		bool quoted = false, any = false;
		foreach (char ch in line)
		{
			if (ch == '"')
			{
				quoted = !quoted;
				any = true;
			}
			else if (char.IsWhiteSpace(ch) && !quoted)
			{
				if (any)
					words.Add(word.ToString());
				word.Clear();
				any = false;
			}
			else
			{
				word.Append(ch);
				any = true;
			}
		}
		if (any)
			words.Add(word.ToString());
		return words;
	}

	// TYPE[#N] followed by members: the longest leading part that names a type is the type.
	static void Resolve(string path, out object target, out List<string> members)
	{
		string[] parts = path.Split('.');
		for (int i = parts.Length; i >= 1; i--)
		{
			// Only the type's last part may carry #N.
			if (Array.FindIndex(parts, 0, i - 1, p => p.Contains("#")) >= 0)
				continue;
			string typePart = string.Join(".", parts, 0, i);
			int number = 1;
			int hash = typePart.IndexOf('#');
			if (hash >= 0)
			{
				if (!int.TryParse(typePart.Substring(hash + 1), NumberStyles.Integer, Invariant, out number) || number < 1)
					throw new CommandError("bad object number in " + typePart);
				typePart = typePart.Substring(0, hash);
			}
			Type type = SceneSetup.FindType(typePart);
			if (type == null)
				continue;
			members = new List<string>(parts).GetRange(i, parts.Length - i);
			List<Object> live = Player.LiveComponents(type);
			if (live.Count < number)
				throw new CommandError("no live " + typePart + "#" + number + " (" + live.Count + " live)");
			target = live[number - 1];
			return;
		}
		throw new CommandError("no type " + parts[0]);
	}

	string Call(string path, List<string> args)
	{
		object target;
		List<string> members;
		Resolve(path, out target, out members);
		if (members.Count == 0)
			throw new CommandError("no method named in " + path);
		string methodName = members[members.Count - 1];
		target = Follow(target, members.GetRange(0, members.Count - 1));
		if (target == null)
			throw new CommandError(path + ": null before " + methodName);
		foreach (MethodInfo m in Methods(target.GetType(), methodName))
		{
			object[] values;
			if (!Convert(m.GetParameters(), args, out values))
				continue;
			object result;
			try
			{
				result = m.Invoke(m.IsStatic ? null : target, values);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return "";
			}
			return m.ReturnType == typeof(void) ? "" : Format(result);
		}
		throw new CommandError("no method " + methodName + " on " + target.GetType().Name + " taking " + args.Count + " argument(s) like those");
	}

	static IEnumerable<MethodInfo> Methods(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(AnyMember))
				if (m.Name == name && !m.IsGenericMethodDefinition)
					yield return m;
	}

	// The arguments converted to the parameters; one left out gets its default.
	static bool Convert(ParameterInfo[] parameters, List<string> args, out object[] values)
	{
		values = new object[parameters.Length];
		if (args.Count > parameters.Length)
			return false;
		for (int i = 0; i < parameters.Length; i++)
		{
			Type t = parameters[i].ParameterType;
			if (i < args.Count)
			{
				if (!TryConvert(args[i], t, out values[i]))
					return false;
			}
			else if (parameters[i].HasDefaultValue)
				values[i] = parameters[i].DefaultValue;
			else
				values[i] = t.IsValueType ? Activator.CreateInstance(t) : null;
		}
		return true;
	}

	static bool TryConvert(string text, Type t, out object value)
	{
		value = null;
		if (text == "null" && !t.IsValueType)
			return true;
		if (t == typeof(string) || t == typeof(object))
		{
			value = text;
			return true;
		}
		if (t == typeof(bool))
		{
			bool b;
			if (!bool.TryParse(text, out b))
				return false;
			value = b;
			return true;
		}
		if (t.IsEnum)
		{
			object e;
			if (!Enum.TryParse(t, text, true, out e))
				return false;
			value = e;
			return true;
		}
		if (t.IsPrimitive)
		{
			double d;
			if (!double.TryParse(text, NumberStyles.Float, Invariant, out d))
				return false;
			try
			{
				value = System.Convert.ChangeType(t == typeof(float) || t == typeof(double) ? (object)d : (object)(long)Math.Round(d), t, Invariant);
			}
			catch (OverflowException)
			{
				return false;
			}
			return true;
		}
		float[] xyz;
		if (t == typeof(Vector2) || t == typeof(Vector3))
		{
			if (!Numbers(text, out xyz))
				return false;
			value = t == typeof(Vector2) ? (object)new Vector2(xyz[0], xyz[1]) : new Vector3(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0f);
			return true;
		}
		// TYPE[#N]: that live object's component.
		if (typeof(Component).IsAssignableFrom(t))
		{
			List<string> members;
			Resolve(text, out value, out members);
			return members.Count == 0 && t.IsInstanceOfType(value);
		}
		if (t.IsAssignableFrom(typeof(PointerEventData)))
		{
			if (!Numbers(text, out xyz))
				return false;
			value = new PointerEventData { position = new Vector2(xyz[0], xyz[1]) };
			return true;
		}
		return false;
	}

	// "x,y" or "x,y,z".
	static bool Numbers(string text, out float[] values)
	{
		string[] parts = text.Split(',');
		values = new float[parts.Length];
		if (parts.Length < 2 || parts.Length > 3)
			return false;
		for (int i = 0; i < parts.Length; i++)
			if (!float.TryParse(parts[i], NumberStyles.Float, Invariant, out values[i]))
				return false;
		return true;
	}

	static double ToDouble(string text)
	{
		double d;
		if (!double.TryParse(text, NumberStyles.Float, Invariant, out d) || d < 0)
			throw new CommandError("not a number of seconds: " + text);
		return d;
	}

	string Get(string path)
	{
		object target;
		List<string> members;
		Resolve(path, out target, out members);
		return Format(Follow(target, members));
	}

	void Set(string path, string text)
	{
		object target;
		List<string> members;
		Resolve(path, out target, out members);
		if (members.Count == 0)
			throw new CommandError("no member named in " + path);
		// The chain of holders, so a struct on the way is written back to its holder.
		List<object> holders = new List<object> { target };
		for (int i = 0; i < members.Count - 1; i++)
		{
			object next = Member(holders[i], members[i]).Get(holders[i]);
			if (next == null)
				throw new CommandError(path + ": " + members[i] + " is null");
			holders.Add(next);
		}
		object value = null;
		for (int i = members.Count - 1; i >= 0; i--)
		{
			MemberRef member = Member(holders[i], members[i]);
			if (i == members.Count - 1 && !TryConvert(text, member.Type, out value))
				throw new CommandError("cannot make " + member.Type.Name + " of " + text);
			member.Set(holders[i], value);
			if (!holders[i].GetType().IsValueType)
				break;
			value = holders[i];
		}
	}

	object Follow(object target, List<string> members)
	{
		foreach (string name in members)
		{
			if (target == null)
				throw new CommandError("null before " + name);
			target = Member(target, name).Get(target);
		}
		return target;
	}

	class MemberRef
	{
		public FieldInfo fieldInfo;
		public PropertyInfo propertyInfo;

		public Type Type { get { return fieldInfo != null ? fieldInfo.FieldType : propertyInfo.PropertyType; } }

		public object Get(object target)
		{
			try
			{
				return fieldInfo != null ? fieldInfo.GetValue(fieldInfo.IsStatic ? null : target) : propertyInfo.GetValue(propertyInfo.GetGetMethod(true).IsStatic ? null : target);
			}
			catch (TargetInvocationException e)
			{
				throw new CommandError((e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message);
			}
		}

		public void Set(object target, object value)
		{
			if (fieldInfo != null)
				fieldInfo.SetValue(fieldInfo.IsStatic ? null : target, value);
			else if (propertyInfo.GetSetMethod(true) != null)
				propertyInfo.SetValue(propertyInfo.GetSetMethod(true).IsStatic ? null : target, value);
			else
				throw new CommandError(propertyInfo.Name + " cannot be set");
		}
	}

	static MemberRef Member(object target, string name)
	{
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, AnyMember);
			if (f != null)
				return new MemberRef { fieldInfo = f };
			PropertyInfo p = t.GetProperty(name, AnyMember);
			if (p != null && p.GetIndexParameters().Length == 0 && p.GetGetMethod(true) != null)
				return new MemberRef { propertyInfo = p };
		}
		throw new CommandError("no member " + name + " on " + target.GetType().Name);
	}

	// A Text (anything with a string text) prints its text, a list its items one a line, an engine object its name.
	static string Format(object value)
	{
		if (value == null || (value is Object && (Object)value == null))
			return "null";
		if (value is string)
			return (string)value;
		if (value is bool)
			return (bool)value ? "true" : "false";
		if (value is Component)
		{
			PropertyInfo text = value.GetType().GetProperty("text", typeof(string));
			if (text != null)
				return (string)text.GetValue(value) ?? "";
		}
		if (value is Object)
			return ((Object)value).name;
		IDictionary dictionary = value as IDictionary;
		if (dictionary != null)
		{
			List<string> lines = new List<string>();
			foreach (DictionaryEntry e in dictionary)
				lines.Add(Format(e.Key) + ": " + Format(e.Value));
			return lines.Count == 0 ? "(none)" : string.Join("\n", lines);
		}
		IEnumerable items = value as IEnumerable;
		if (items != null)
		{
			List<string> lines = new List<string>();
			foreach (object item in items)
				lines.Add(Format(item));
			return lines.Count == 0 ? "(none)" : string.Join("\n", lines);
		}
		IFormattable formattable = value as IFormattable;
		if (formattable != null)
			return formattable.ToString(null, Invariant);
		return value.ToString();
	}

	string List(string typeName)
	{
		Type type = SceneSetup.FindType(typeName);
		if (type == null)
			throw new CommandError("no type " + typeName);
		List<Object> live = Player.LiveComponents(type);
		if (live.Count == 0)
			return "(none)";
		List<string> lines = new List<string>();
		for (int i = 0; i < live.Count; i++)
		{
			GameObject go = live[i] as GameObject ?? ((Component)live[i]).gameObject;
			lines.Add(typeName + "#" + (i + 1) + " " + go.name + (go.activeInHierarchy ? " active" : " inactive"));
		}
		return string.Join("\n", lines);
	}

	// A new object with that component in the running scene, as placed in a scene.
	string Add(string typeName)
	{
		Type type = ComponentType(typeName);
		Component c = new GameObject(type.Name).AddComponent(type);
		return typeName + "#" + (Player.LiveComponents(type).IndexOf(c) + 1);
	}

	static Type ComponentType(string typeName)
	{
		Type type = SceneSetup.FindType(typeName);
		if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			throw new CommandError("no component type " + typeName);
		return type;
	}
}
