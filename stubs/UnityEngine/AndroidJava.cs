// Stand-in for Unity's UnityEngine.AndroidJavaClass and AndroidJavaObject (calls into the Android device):
// each call is printed and returns its type's default; a static object asked for is a placeholder of the same kind.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public T Call<T>(string methodName, params object[] args)
		{
			Print("Call", methodName, args);
			return default(T);
		}

		public void CallStatic(string methodName, params object[] args) { Print("CallStatic", methodName, args); }

		public T GetStatic<T>(string fieldName)
		{
			Print("GetStatic", fieldName, new object[0]);
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(className + "." + fieldName);
			return default(T);
		}

		void Print(string kind, string name, object[] args)
		{
			string[] texts = new string[args == null ? 0 : args.Length];
			for (int i = 0; i < texts.Length; i++)
				texts[i] = args[i] == null ? "null" : Convert.ToString(args[i], System.Globalization.CultureInfo.InvariantCulture);
			Console.Out.WriteLine("Android " + className + " " + kind + " " + name + "(" + string.Join(", ", texts) + ")");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
