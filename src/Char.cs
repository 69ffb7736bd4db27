/*
 * A character on the map: the player's own (myCharz), the player's pet (myPetz) and the others
 * the server sends. It carries its looks (head, body, leg), position and facing, combat state and
 * the per-character effect state of the painters. CharInfo holds, for each avatar pose, the frame
 * and offset of the head, leg and body; the body frames run through the pose slots 0 to 16.
 */
public class Char
{
	public static int[][][] CharInfo = BuildCharInfo();

	public static bool isLoadingMap;

	public static bool isLockKey;

	private static Char myChar;

	private static Char myPet;

	public int charID;

	public string cName = string.Empty;

	public int head = -1;

	public int body = -1;

	public int leg = -1;

	public int cgender;

	public int cx;

	public int cy;

	public int cdir = 1;

	public int ch;

	public int cH_new;

	public int statusMe;

	public bool me;

	public bool isDie;

	public bool isPet;

	public bool isMiniPet;

	public bool isInvisible;

	public bool isMafuba;

	public bool isTeleport;

	public bool isFusion;

	public bool isPaintNewSkill;

	public int idAuraEff = -1;

	public int indexSkill;

	public SkillPaint skillPaint;

	public SkillPaint skillPaintRandomPaint;

	public Skill myskill;

	public Mob[] attMobs;

	public Char[] attChars;

	public Mob mobFocus;

	public Char charFocus;

	public Item[] arrItemBag;

	public Skill[] arrPetSkill;

	public int animeMorphHead = -1;

	public long animeMorphAt;

	public int animeMorphModel = -1;

	public LoiLongVisuals loiLongVisuals = new LoiLongVisuals();

	private static int[][][] BuildCharInfo()
	{
		int[][][] info = new int[17][][];
		for (int i = 0; i < info.Length; i++)
		{
			info[i] = new int[][] { new int[] { 0, -13, 33 }, new int[] { 1, -8, 10 }, new int[] { i, -9, 16 } };
		}
		return info;
	}

	public static Char myCharz()
	{
		if (myChar == null)
		{
			myChar = new Char { me = true };
		}
		return myChar;
	}

	public static Char myPetz()
	{
		if (myPet == null)
		{
			myPet = new Char { isPet = true };
		}
		return myPet;
	}

	public static void clearMyChar()
	{
		myChar = null;
		myPet = null;
	}

	public SkillInfoPaint[] skillInfoPaint()
	{
		return skillPaint == null ? null : skillPaint.skillStand;
	}

	public bool CanPaintCharacterDecoration()
	{
		return !isInvisible;
	}

	public int avatarz()
	{
		return AvatarPortrait.KnownIcon(head);
	}
}
