// Stand-in for the UI library's UISprite: holds its atlas, sprite name and fill amount; nothing is drawn.
using UnityEngine;

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;
    public float fillAmount = 1f;

    public UIAtlas.Sprite GetAtlasSprite() { return atlas != null ? atlas.GetSprite(spriteName) : null; }
}
