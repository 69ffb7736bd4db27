/*
 * The small information box shown while the client waits.
 */
public class InfoDlg
{
	public static bool isShow;

	public static void hide()
	{
		isShow = false;
	}
}
