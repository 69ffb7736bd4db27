/*
 * Logs the player in: the account typed on this screen (GameCanvas.acc and pass) or, failing
 * that, the one saved by the last login. timeLogin marks a login sent and not yet answered.
 */
public class LoginScr : mScreen
{
	public static bool isContinueToLogin;

	public static string serverName = string.Empty;

	public static long timeLogin;

	public void doLogin()
	{
		NativeLoginDiagnostics.Begin();
		string acc = !string.IsNullOrEmpty(GameCanvas.acc) ? GameCanvas.acc : Rms.loadRMSString("acc");
		string pass = !string.IsNullOrEmpty(GameCanvas.pass) ? GameCanvas.pass : Rms.loadRMSString("pass");
		if (string.IsNullOrEmpty(acc) || string.IsNullOrEmpty(pass))
		{
			GameCanvas.startOKDlg("Chưa có tài khoản để đăng nhập.");
			return;
		}
		Rms.saveRMSString("acc", acc);
		Rms.saveRMSString("pass", pass);
		timeLogin = mSystem.currentTimeMillis();
		Service.gI().login(acc, pass);
	}

	public override void paint(mGraphics g)
	{
		base.paint(g);
		GameBranding.PaintLogo(g, GameCanvas.w / 2, GameCanvas.h / 3, mGraphics.HCENTER | mGraphics.VCENTER);
		mFont.tahoma_7_white.drawString(g, GameBranding.ServerLabel(serverName), GameCanvas.w / 2, GameCanvas.h * 2 / 3, mFont.CENTER);
	}
}
