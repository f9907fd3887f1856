/*
 * Intensity row: a type, a time, and integer values per action kind.
 */
using UnityEngine;

public class IntensityData : BaseData
{
    public string type;
    public float time;
    public int @base;
    public int move;
    public int shoot;
    public int shootOnMove;
    public int grenade;
    public int rocket;
    public int sniper;
    public int drone;
}
