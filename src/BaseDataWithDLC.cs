/*
 * Adds a list of required DLC packs to a data record and asks the global DLC handler about it.
 * Process builds the list that the other methods read, so Process must run before any of them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

public class BaseDataWithDLC : BaseData
{
	public string requiredDLCPacks;

	private List<string> _requiredDLCPacks;

	public override void Process()
	{
		_requiredDLCPacks = requiredDLCPacks.HumanListToList();
	}

	public bool IsLockedByDLC()
	{
		float notUsed;
		return !Singleton.dlc.IsPacksReady(_requiredDLCPacks, out notUsed);
	}

	public void DownloadDLC()
	{
		Singleton.dlc.DownloadPacks(_requiredDLCPacks);
	}

	public DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
	{
		return Singleton.dlc.CheckPacksState(_requiredDLCPacks, out size, out loadedSize);
	}
}
