/*
 * Player options of the client: the low-load mode that stops decorative effects, and the caption
 * of the auto-buy command.
 */
public class ModFunc
{
	public static bool GiamDungLuong;

	public static string strAutoBuy = "Tự động mua";
}
