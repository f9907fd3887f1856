/*
 * Base for data records deserialized from XML, with an id attribute and lifecycle hooks Process,
 * Check, Preload and Release that do nothing unless a subclass overrides them.
 */
using UnityEngine;

public abstract class BaseData
{
	[System.Xml.Serialization.XmlAttribute]
	public string id;

	public virtual void Process()
	{
	}

	public virtual void Check()
	{
	}

	public virtual void Preload()
	{
	}

	public virtual void Release()
	{
	}

	/// <summary>
	/// The two-argument overloads pass allowEmpty as false.
	/// </summary>
	protected void CheckResourcePath(string path)
	{
		CheckResourcePath(path, false);
	}

	protected void CheckResourcePath(string path, bool allowEmpty)
	{
    }
    
    protected void CheckPathInResourcesOrBundles(string folder, string path) {
        CheckPathInResourcesOrBundles(folder, path, false);
	}

	protected void CheckPathInResourcesOrBundles(string folder, string path, bool allowEmpty)
	{
	}
}
