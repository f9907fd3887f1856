// Stand-in for the UI library's UIInput: a text field holding its text, with the validator the game gives it that
// each character typed on the phone's keyboard goes through.
using UnityEngine;

public class UIInput : MonoBehaviour, IMGUILayoutElement
{
    public delegate char Validator(string currentText, char nextChar);

    string mText = "";

    public Validator validator;
    public bool selected;
    public string text { get { return mText; } set { mText = value ?? ""; } }

    // The phone's keyboard hands over its text, as the library reads it: the field takes it a character at a time,
    // each through the validator, which may change it or drop it (by giving 0).
    public void Type(string keyboardText)
    {
        mText = "";
        foreach (char c in keyboardText)
        {
            char ch = validator != null ? validator(mText, c) : c;
            if (ch != 0) mText += ch;
        }
    }
}
