/*
 * Data row for a downloadable pack, holding only its size.
 */
using UnityEngine;

public class DLCPackData : BaseData
{

	public float size;

}
