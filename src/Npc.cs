/*
 * A non-player character.
 */
public class Npc : Char
{
}
