// Stand-in for Unity's UnityEngine.Object: the base of every engine object; a destroyed object compares equal to null.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;

		readonly int instanceId = nextInstanceId++;
		string _name = "";

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		// False once the object is destroyed; assets are never destroyed here.
		internal virtual bool IsAlive { get { return true; } }

		// Using a destroyed object throws, as in Unity.
		internal void CheckAlive()
		{
			if (!IsAlive)
				throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.\nYour script should either check if it is null or you should not destroy the object.");
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || !a.IsAlive;
			bool bNull = (object)b == null || !b.IsAlive;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return o != null; }

		public override bool Equals(object other) { return ReferenceEquals(this, other); }

		public override int GetHashCode() { return instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original); }

		// The object goes at the end of the frame, as in Unity.
		public static void Destroy(Object obj) { Player.ScheduleDestroy(obj); }

		public static void DontDestroyOnLoad(Object target) { Scenes.DontDestroyOnLoad(target); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Player.FindLive(type, false))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Player.FindLive(typeof(T), false))
				list.Add((T)o);
			return list.ToArray();
		}
	}
}
