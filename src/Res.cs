/*
 * Small shared helpers: debug output, a random integer in [a, b), splitting a string on a
 * separator and grouping a number's thousands.
 */
using System;
using UnityEngine;

public class Res
{
	private static readonly MyRandom r = new MyRandom();

	public static void outz(string s)
	{
		Debug.Log(s);
	}

	public static int random(int a, int b)
	{
		return a + r.nextInt(b - a);
	}

	public static string[] split(string original, string separator, int count)
	{
		return original.Split(new string[] { separator }, StringSplitOptions.None);
	}

	public static string formatNumber2(long number)
	{
		return number.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture).Replace(',', '.');
	}
}
