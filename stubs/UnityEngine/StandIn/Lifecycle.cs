// Part of the engine stand-in: adds components and sends Awake, OnEnable, OnDisable and OnDestroy as objects are
// added, activated, deactivated and destroyed. While a scene or a clone is being put together, Awake and OnEnable
// wait until it is complete, as when Unity loads a scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.StandIn
{
	internal static class Lifecycle
	{
		static int batchDepth;
		static readonly List<Behaviour> pendingActivation = new List<Behaviour>();

		internal static void BeginBatch() { batchDepth++; }

		internal static void EndBatch()
		{
			if (--batchDepth > 0)
				return;
			while (pendingActivation.Count > 0)
			{
				Behaviour[] list = pendingActivation.ToArray();
				pendingActivation.Clear();
				foreach (Behaviour b in list)
					Activate(b);
			}
		}

		internal static void Reset()
		{
			batchDepth = 0;
			pendingActivation.Clear();
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || typeof(Transform).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			BeginBatch();
			try
			{
				foreach (Type required in RequiredComponents(type))
					if (go.GetComponent(required) == null)
						AddComponent(go, required);
				Component c;
				try
				{
					c = (Component)Activator.CreateInstance(type, true);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
					throw;
				}
				Attach(go, c);
				SceneFiller.Fill(c);
				Behaviour b = c as Behaviour;
				if (b != null && go.activeInHierarchy)
					Activate(b);
				return c;
			}
			finally
			{
				EndBatch();
			}
		}

		internal static void Attach(GameObject go, Component c)
		{
			c.gameObject_ = go;
			go.components.Add(c);
			Player.Register(c);
		}

		// Types named by [RequireComponent] attributes on the type or its bases, whoever declares that attribute.
		static IEnumerable<Type> RequiredComponents(Type type)
		{
			for (Type t = type; t != null; t = t.BaseType)
				foreach (CustomAttributeData a in t.GetCustomAttributesData())
				{
					if (a.AttributeType.Name != "RequireComponent")
						continue;
					foreach (CustomAttributeTypedArgument arg in a.ConstructorArguments)
						if (arg.Value is Type)
							yield return (Type)arg.Value;
				}
		}

		// Awake once, then OnEnable if enabled; queued while something is being put together.
		internal static void Activate(Behaviour b)
		{
			if (batchDepth > 0)
			{
				pendingActivation.Add(b);
				return;
			}
			if (!b.IsAlive || !b.gameObject_.activeInHierarchy)
				return;
			if (!b.awoken)
			{
				b.awoken = true;
				Messages.Send(b, "Awake");
			}
			if (b.enabled && !b.enabledSent && b.IsAlive && b.gameObject_.activeInHierarchy)
				SendEnable(b);
		}

		internal static void SendEnable(Behaviour b)
		{
			if (b.enabledSent)
				return;
			b.enabledSent = true;
			Messages.Send(b, "OnEnable");
		}

		internal static void SendDisable(Behaviour b)
		{
			if (!b.enabledSent)
				return;
			b.enabledSent = false;
			Messages.Send(b, "OnDisable");
		}

		// The object and those of its children that follow it became active or inactive in the hierarchy.
		internal static void HierarchyActiveChanged(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b == null || c.destroyed_)
					continue;
				if (active)
					Activate(b);
				else
				{
					SendDisable(b);
					MonoBehaviour mb = b as MonoBehaviour;
					if (mb != null)
						Coroutines.StopAll(mb);
				}
			}
			foreach (Transform child in go.transform_.children_.ToArray())
				if (child.gameObject_.activeSelf && !child.gameObject_.destroyed)
					HierarchyActiveChanged(child.gameObject_, active);
		}

		// OnDisable and OnDestroy for the object, then for all below it; then they are gone.
		internal static void DestroyNow(GameObject go)
		{
			if (go.destroyed)
				return;
			foreach (Component c in go.components.ToArray())
				if (!(c is Transform))
					DestroyNow(c);
			foreach (Transform child in go.transform_.children_.ToArray())
				DestroyNow(child.gameObject_);
			go.destroyed = true;
			go.transform_.destroyed_ = true;
			Transform parent = go.transform_.parent_;
			if (parent != null)
				parent.children_.Remove(go.transform_);
		}

		internal static void DestroyNow(Component c)
		{
			if (c.destroyed_)
				return;
			if (c is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
				return;
			}
			Behaviour b = c as Behaviour;
			if (b != null)
			{
				SendDisable(b);
				MonoBehaviour mb = b as MonoBehaviour;
				if (mb != null)
				{
					Coroutines.StopAll(mb);
					Invokes.Cancel(mb, null);
				}
				if (b.awoken)
					Messages.Send(b, "OnDestroy");
			}
			c.destroyed_ = true;
			c.gameObject_.components.Remove(c);
		}
	}
}
