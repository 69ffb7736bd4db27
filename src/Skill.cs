/*
 * One learned skill: its template and the numbers of its level.
 */
public class Skill
{
	public SkillTemplate template;

	public short skillId;

	public int point;

	public long powRequire;

	public int coolDown;

	public int manaUse;

	public int maxFight;

	public int damage;

	public string moreInfo;
}
