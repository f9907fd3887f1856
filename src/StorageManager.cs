using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Files of the game's own in the persistent data folder, written and read as XML.
/// </summary>
public static class StorageManager
{
	public static string PersistentDataPath { get { return Application.persistentDataPath; } }

	public static void WriteXml(string fileName, object data)
	{
		string path = Path.Combine(PersistentDataPath, fileName);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (var stream = File.Create(path))
			new XmlSerializer(data.GetType()).Serialize(stream, data);
	}

	public static object ReadXml(string fileName, Type type)
	{
		return ReadXmlFromLocation(Path.Combine(PersistentDataPath, fileName), type);
	}

	public static object ReadXmlFromLocation(string path, Type type)
	{
		using (var stream = File.OpenRead(path))
			return new XmlSerializer(type).Deserialize(stream);
	}
}
