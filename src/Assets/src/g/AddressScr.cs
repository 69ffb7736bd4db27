/*
 * Screen that holds IP, port and version fields with OK and Back commands.
 */
namespace Assets.src.g;

public class AddressScr : mScreen
{
	private int xLog, yLog;
	private TField ip, port, version;
	private Command cmdOK, cmdBack;
}
