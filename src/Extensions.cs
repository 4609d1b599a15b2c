using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers the game calls as extension methods on lists, GameObjects and RectTransforms.
/// Randomness comes from UnityEngine.Random.
/// </summary>
public static class Extensions
{
	/// <summary>
	/// Shuffles the list in place (Fisher-Yates).
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}

	/// <summary>
	/// A random element; throws on an empty list.
	/// </summary>
	public static T GetRandom<T>(this IList<T> list)
	{
		return list[Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Removes a random element and returns it.
	/// </summary>
	public static T PopRandom<T>(this List<T> list)
	{
		return list.Pop(Random.Range(0, list.Count));
	}

	/// <summary>
	/// Removes the last element and returns it.
	/// </summary>
	public static T Pop<T>(this List<T> list)
	{
		return list.Pop(list.Count - 1);
	}

	/// <summary>
	/// Removes the element at index and returns it.
	/// </summary>
	public static T Pop<T>(this List<T> list, int index)
	{
		T item = list[index];
		list.RemoveAt(index);
		return item;
	}

	public static T GetLast<T>(this IList<T> list)
	{
		return list[list.Count - 1];
	}

	public static T Get<T>(this IList<T> list, int index)
	{
		return list[index];
	}

	/// <summary>
	/// Adds the item only if the list does not hold it yet.
	/// </summary>
	public static void AddExclusive<T>(this List<T> list, T item)
	{
		if (!list.Contains(item))
		{
			list.Add(item);
		}
	}

	/// <summary>
	/// Adds each item the list does not hold yet.
	/// </summary>
	public static void AddExclusive<T>(this List<T> list, IEnumerable<T> items)
	{
		foreach (T item in items)
		{
			list.AddExclusive(item);
		}
	}

	/// <summary>
	/// The GameObjects of the direct children, in sibling order.
	/// </summary>
	public static GameObject[] Children(this GameObject gameObject)
	{
		Transform transform = gameObject.transform;
		GameObject[] children = new GameObject[transform.childCount];
		for (int i = 0; i < children.Length; i++)
		{
			children[i] = transform.GetChild(i).gameObject;
		}
		return children;
	}

	/// <summary>
	/// Sets the anchored y position, keeping x.
	/// </summary>
	public static void SetY(this RectTransform rectTransform, float y)
	{
		Vector2 position = rectTransform.anchoredPosition;
		position.y = y;
		rectTransform.anchoredPosition = position;
	}
}
