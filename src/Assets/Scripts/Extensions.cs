/*
 * Provides a word splitter for enum-style names and an in-place shuffle driven by
 * UnityEngine.Random.
 */
using System.Collections.Generic;
using System.Text;

public static class Extensions
{
	// "ContinentalArmy" reads "Continental Army"
	public static string ToWords(this string value)
	{
		StringBuilder words = new StringBuilder();
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			// A space goes before a capital that follows a lowercase letter, or before the last
			// capital of a run that is followed by lowercase, so "AIDifficulty" gives "AI
			// Difficulty".
			if (i > 0 && char.IsUpper(c) && (char.IsLower(value[i - 1]) || (i + 1 < value.Length && char.IsUpper(value[i - 1]) && char.IsLower(value[i + 1]))))
			{
				words.Append(' ');
			}
			words.Append(c);
		}
		return words.ToString();
	}

	// Fisher-Yates shuffle on Unity's random numbers
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			// The int overload of Range excludes its maximum, so j runs from 0 to i.
			int j = UnityEngine.Random.Range(0, i + 1);
			T value = list[i];
			list[i] = list[j];
			list[j] = value;
		}
	}
}
