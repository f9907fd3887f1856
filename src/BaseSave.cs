using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// One part of the player's progress, kept as XML in its own file of the persistent data folder. Its
/// nested controller is the only writer and raises flush after a change; the owner then writes it.
/// </summary>
public abstract class BaseSave<TSave, TController>
	where TSave : BaseSave<TSave, TController>, new()
	where TController : BaseSave<TSave, TController>.BaseController, new()
{
	public class BaseController
	{
		protected TSave _save;

		public bool flush { get; set; }

		public TSave save { get { return _save; } }

		internal void Attach(TSave save)
		{
			_save = save;
		}

		/// <summary>
		/// Writes the save when a change raised flush, or always when forced.
		/// </summary>
		public void Write(bool force)
		{
			if (!flush && !force) return;
			Directory.CreateDirectory(Application.persistentDataPath);
			using (var stream = File.Create(FilePath))
				new XmlSerializer(typeof(TSave)).Serialize(stream, _save);
			flush = false;
		}
	}

	public static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, typeof(TSave).Name + ".xml"); }
	}

	public static bool Exists()
	{
		return File.Exists(FilePath);
	}

	/// <summary>
	/// Reads the saved file, or hands the given new save over (flushed, so it is written).
	/// </summary>
	public static TController Load(TSave fresh)
	{
		var controller = new TController();
		if (Exists())
		{
			using (var stream = File.OpenRead(FilePath))
				controller.Attach((TSave)new XmlSerializer(typeof(TSave)).Deserialize(stream));
		}
		else
		{
			controller.Attach(fresh ?? new TSave());
			controller.flush = true;
		}
		return controller;
	}
}
