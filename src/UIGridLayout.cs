using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lays objects out in rows and columns over an area of Width by Height centred on itself: the
/// items of a row share the width evenly, the rows share the height. Items are put under the grid
/// when added.
/// </summary>
public class UIGridLayout : MonoBehaviour, IMGUILayoutElement
{
	class Item
	{
		public GameObject go;
		public int col;
		public int row;
	}

	readonly List<Item> _items = new List<Item>();

	public float Width { get; set; }
	public float Height { get; set; }

	public int colCount
	{
		get { return _items.Count == 0 ? 0 : _items.Max(i => i.col) + 1; }
	}

	public int rowCount
	{
		get { return _items.Count == 0 ? 0 : _items.Max(i => i.row) + 1; }
	}

	/// <summary>
	/// Adds the item at the end of the row.
	/// </summary>
	public void AddItemInRow(GameObject go, int row)
	{
		AddItem(go, _items.Count(i => i.row == row), row);
	}

	/// <summary>
	/// Adds the item at the bottom of the column.
	/// </summary>
	public void AddItemInCol(GameObject go, int col)
	{
		AddItem(go, col, _items.Count(i => i.col == col));
	}

	public void AddItem(GameObject go, int col, int row)
	{
		go.transform.SetParent(transform, false);
		_items.Add(new Item { go = go, col = col, row = row });
		UpdateLayout();
	}

	/// <summary>
	/// Removes and destroys the items.
	/// </summary>
	public void Clear()
	{
		foreach (Item item in _items)
		{
			if (item.go == null) continue;
			item.go.SetActive(false);
			Destroy(item.go);
		}
		_items.Clear();
	}

	public void UpdateLayout()
	{
		_items.RemoveAll(i => i.go == null);
		int rows = rowCount;
		foreach (Item item in _items)
		{
			int inRow = _items.Count(i => i.row == item.row);
			float x = Width * ((item.col + 0.5f) / Mathf.Max(inRow, item.col + 1) - 0.5f);
			float y = rows > 1 ? Height * (0.5f - (item.row + 0.5f) / rows) : 0f;
			Transform t = item.go.transform;
			t.localPosition = new Vector3(x, y, t.localPosition.z);
		}
	}
}
