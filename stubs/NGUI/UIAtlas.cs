// Stand-in for the UI library's UIAtlas: the list of sprites (name and rectangle) that UISprites name.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public class Sprite
    {
        public string name = "Unity Bug";
        public Rect outer = new Rect(0f, 0f, 1f, 1f);
    }

    public List<Sprite> spriteList = new List<Sprite>();

    public Sprite GetSprite(string name) { return spriteList.Find(s => s.name == name); }
}
