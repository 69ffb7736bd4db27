/*
 * Images by name from the ImgByName folder, kept in a table once loaded.
 */
public class ImgByName
{
	public static MyHashTable hashImagePath = new MyHashTable();

	public static MainImage getImagePath(string name, MyHashTable table)
	{
		MainImage image = (MainImage)table.get(name);
		if (image == null || image.img == null || image.img.texture == null)
		{
			image = new MainImage { img = GameCanvas.loadImage("/ImgByName/" + name + ".png") };
			table.put(name, image);
		}
		return image;
	}
}
