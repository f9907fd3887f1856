using Zenmetor.Localization;

/// <summary>
/// Shown while an item's downloadable content loads: how much of it has come, or that the download
/// failed. The shop removes it when the item is ready or another item is selected.
/// </summary>
public class DLCLoadingInfo : NUIElement
{
	UILabel _label;
	CommonShopItem _item;

	public static DLCLoadingInfo Create()
	{
		return Create<DLCLoadingInfo>();
	}

	void Awake()
	{
		GetComponent(ref _label, "Label");
	}

	public void Init(CommonShopItem item)
	{
		_item = item;
		UpdateState();
	}

	void Update()
	{
		if (_item != null) UpdateState();
	}

	void UpdateState()
	{
		float size, loadedSize;
		switch (_item.GetDLCPacksState(out size, out loadedSize))
		{
		case DLCHandler.PacksState.InProgress:
			_label.text = Strings.GetStringFormat("DOWNLOADING... {0:0.0} / {1:0.0} MB", loadedSize, size);
			break;
		case DLCHandler.PacksState.Failed:
			_label.text = Strings.GetString("DOWNLOAD FAILED");
			break;
		default:
			_label.text = Strings.GetString("DOWNLOAD COMPLETE");
			break;
		}
	}
}
