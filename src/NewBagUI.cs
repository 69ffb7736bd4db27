/*
 * A lazily created single popup that paints a panel inset 40 pixels, plus a close button, while
 * isShow is true. Pressing the button calls perform with action 0, which hides the popup.
 */
using System;

[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
public class NewBagUI : IActionListener
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private static NewBagUI instance;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public bool isShow;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	private Command cmdClose;

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static NewBagUI GI()
	{
		return instance ?? (instance = new NewBagUI());
	}

	public NewBagUI()
	{
		// The listener is this object and the action id is 0, which is the id perform checks.
		this.cmdClose = new Command(string.Empty, this, 0, null)
		{
			x = 40,
			y = 40,
			img = Panel.imgX,
			cmdClosePanel = true
		};
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public void Paint(mGraphics g)
	{
		if (this.isShow)
		{
			// On an 800 by 480 canvas this draws a 720 by 400 popup at 40,40.
			PopUp.paintPopUp(g, 40, 40, GameCanvas.w - 2 * 40, GameCanvas.h - 2 * 40, -1, true);
			this.cmdClose.paint(g);
		}
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public void perform(int idAction, object p)
	{
		if (idAction == 0)
		{
			this.isShow = false;
		}
	}
}
