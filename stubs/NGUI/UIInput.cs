// Stand-in for the UI library's UIInput: a text field holding its text; typed characters (the OnInput message)
// pass its validator, which may change a character or drop it by returning 0.
using UnityEngine;

public class UIInput : MonoBehaviour, IMGUILayoutElement
{
    public delegate char Validator(string currentText, char nextChar);

    string mText = "";

    public Validator validator;
    public bool selected;
    public string text { get { return mText; } set { mText = value ?? ""; } }

    void OnInput(string input)
    {
        if (!selected) return;
        foreach (char c in input)
        {
            char ch = validator != null ? validator(mText, c) : c;
            if (ch != 0) mText += ch;
        }
    }
}
