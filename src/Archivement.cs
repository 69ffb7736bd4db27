/// <summary>
/// Plain data holder with two info strings, a money amount and finish and receive flags.
/// </summary>
public class Archivement
{
	public string info1;

	public string info2;

	public int money;

	public bool isFinish;

	public bool isRecieve;
}
