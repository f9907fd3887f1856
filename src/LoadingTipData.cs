/*
 * Loading tip row: an index, a text id and text parameters.
 */
using UnityEngine;
 
public class LoadingTipData : BaseData
{
    public int tipIndex;
    public string tipTextId;
    public string tipTextParams;
}
