/*
 * Writes the client's diagnostic lines to the engine log.
 */
using UnityEngine;

public class Cout
{
	public static void println(string s)
	{
		Debug.Log(s);
	}

	public static void LogError3(string s)
	{
		Debug.LogError(s);
	}
}
