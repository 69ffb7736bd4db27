/*
 * One frame of a skill animation: the character's status in it and the arrow it fires, if any.
 */
public class SkillInfoPaint
{
	public int status;

	public int arrowId;
}
