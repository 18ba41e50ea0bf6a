using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Small helpers the game calls on collections, strings and dates.
/// </summary>
public static class CommonExtensions
{
	static readonly Random _random = new Random();

	/// <summary>
	/// Runs the action on each element as the sequence is enumerated, and passes the element on.
	/// </summary>
	public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T> action)
	{
		foreach (var element in source)
		{
			action(element);
			yield return element;
		}
	}

	/// <summary>
	/// An element picked at random; the list must not be empty.
	/// </summary>
	public static T GetRandomElement<T>(this IList<T> list)
	{
		lock (_random)
		{
			return list[_random.Next(list.Count)];
		}
	}

	/// <summary>
	/// True for the type's default value (null, 0, or a default struct such as the pair
	/// FirstOrDefault gives when nothing matched).
	/// </summary>
	public static bool IsTNull<T>(this T value)
	{
		return EqualityComparer<T>.Default.Equals(value, default(T));
	}

	public static DateTime AddADay(this DateTime date)
	{
		return date.AddDays(1);
	}

	public static string RemoveWhitespace(this string text)
	{
		return new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray());
	}

	/// <summary>
	/// The text as an int, or defaultValue when it is not one.
	/// </summary>
	public static int ParseInt(this string text, int defaultValue)
	{
		int value;
		return int.TryParse(text, out value) ? value : defaultValue;
	}

	public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
	{
		foreach (var item in items)
		{
			collection.Add(item);
		}
	}
}
