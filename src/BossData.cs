/*
 * Row for one boss, loaded from the Bosses_Bosses sheet.
 */
using UnityEngine;
using System.Xml.Serialization;

public class BossData : BaseData
{
    public int tier;
    public int order;

    public string name;
    public string image;

    public bool isWide = false;
}
