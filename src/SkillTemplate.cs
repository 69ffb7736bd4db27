/*
 * The shared definition of a skill. Type 2 buffs another player and type 3 is used on oneself
 * alone.
 */
public class SkillTemplate
{
	public int id;

	public int classId;

	public string name;

	public int maxPoint;

	public int manaUseType;

	public int type;

	public int iconId;

	public string[] description;

	public string damInfo;

	public Skill[] skills;

	public bool isBuffToPlayer()
	{
		return type == 2;
	}

	public bool isUseAlone()
	{
		return type == 3;
	}
}
