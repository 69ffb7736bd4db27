/*
 * The animation of a skill: its id and its frames.
 */
public class SkillPaint
{
	public int id;

	public SkillInfoPaint[] skillStand;
}
