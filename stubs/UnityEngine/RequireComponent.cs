// Stand-in for Unity's UnityEngine.RequireComponent: names a component that AddComponent adds first when the object
// lacks it (for the class that declares it and the classes derived from it).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		// The engine stand-in reads the type from the attribute's constructor argument.
		public RequireComponent(Type requiredComponent)
		{
		}
	}
}
