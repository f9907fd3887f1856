/*
 * Row for one boss dialog line, loaded from Bosses_Dialogs.
 */
using System.Xml.Serialization;

public class BossDialogData : BaseData
{
    public string boss;
    public int moment;
    public int num;
    public int speaker;
    public string text;
}
