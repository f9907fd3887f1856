/*
 * Data row pairing three color strings with multipliers, plus a name and a material.
 */
using UnityEngine;

public class ColorData : BaseData
{

    public string name;
    public string colorA;
    public float multA;
    public string colorB;
    public float multB;
    public string colorC;
    public float multC;
    public string material;

}
