/*
 * The client's item and storage panel: its type, tab and selection, whether it is shown, the
 * items put up for combining, and the ring-storage fields that the storage-open reply fills.
 */
public class Panel
{
	public static Image imgX = GameCanvas.loadImage("/mainImage/imgX.png");

	public int type;

	public bool isShow;

	public int currentTabIndex;

	public int selected;

	public Panel tabIcon;

	public MyVector vItemCombine = new MyVector();

	public bool isRingStorage;

	public int ringStorageIcon = -1;

	public string ringStorageName;

	public void init()
	{
		vItemCombine.removeAllElements();
		isRingStorage = false;
		ringStorageIcon = -1;
		ringStorageName = null;
	}

	public void show()
	{
		isShow = true;
	}

	public void hide()
	{
		isShow = false;
	}
}
