/*
 * The client's text in the language in use. loadLanguague switches between Vietnamese (0) and
 * English (1); any other value keeps the language in use.
 */
public class mResources
{
	public static sbyte language;

	public static string maychutathoacmatsong = "Máy chủ đang tắt hoặc mất kết nối.";

	public static string buy_with = "Mua với giá";

	public static void loadLanguague(sbyte newLanguage)
	{
		if (newLanguage == 0)
		{
			maychutathoacmatsong = "Máy chủ đang tắt hoặc mất kết nối.";
			buy_with = "Mua với giá";
		}
		else if (newLanguage == 1)
		{
			maychutathoacmatsong = "The server is down or the connection was lost.";
			buy_with = "Buy for";
		}
		else
		{
			return;
		}
		language = newLanguage;
	}
}
