/*
 * Vertical scroll state of a list: cmy is the offset scrolled so far.
 */
public class Scroll
{
	public int cmy;
}
