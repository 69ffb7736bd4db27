/*
 * Classifies back-gear icon ids 20300 to 20344. Frame icons leave out every ninth id, such as
 * 20308 and 20317.
 */
namespace Assets.src.g;

public static class AnimeBackCatalog
{
	public static bool IsIcon(int id)
	{
		return id >= 20300 && id <= 20344;
	}

	public static bool IsFrameIcon(int id)
	{
		return IsIcon(id) && (id - 20300) % 9 < 8;
	}
}
