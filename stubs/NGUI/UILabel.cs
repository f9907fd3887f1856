// Stand-in for the UI library's UILabel: holds its text, colour, line limits and outline effect; nothing is drawn.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Outline }

    string mText = "";

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int lineWidth;
    public int maxLineCount;
    public bool shrinkToFit;
    public Effect effectStyle = Effect.None;
    public Color effectColor = Color.black;
    public Vector2 effectDistance = Vector2.one;

    // The text's extent in units of the font size (the transform's scale): a glyph is taken as half a unit
    // wide, a line as one unit high; colour codes such as [ff0000] and [-] take no room.
    public override Vector2 relativeSize
    {
        get
        {
            string[] lines = Regex.Replace(mText, @"\[([0-9a-fA-F]{6}|-)\]", "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * 0.5f, lines.Length);
        }
    }
}
