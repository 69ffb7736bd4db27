/*
 * An image found by name through ImgByName.
 */
public class MainImage
{
	public Image img;
}
