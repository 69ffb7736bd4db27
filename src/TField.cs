/*
 * A text input field of a screen.
 */
public class TField
{
}
