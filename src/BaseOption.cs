/*
 * Option record holding a name and a string value; Get converts a named option's value to T.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class BaseOption : BaseData
{
	public string name;
	public string value;

	protected static T Get<T, V>(string name, Dictionary<string, V> from) where V : BaseOption
	{
		return from[name].value.ConvertGeneric<T>();
	}
}
