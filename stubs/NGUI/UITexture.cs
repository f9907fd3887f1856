// Stand-in for the UI library's UITexture: holds its texture, material and UV rectangle; nothing is drawn.
using UnityEngine;

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public override Material material { get; set; }
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}
