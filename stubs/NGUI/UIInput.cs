// Stand-in for the UI library's UIInput: a text field holding its text, with the validator the game gives it.
using UnityEngine;

public class UIInput : MonoBehaviour, IMGUILayoutElement
{
    public delegate char Validator(string currentText, char nextChar);

    string mText = "";

    public Validator validator;
    public bool selected;
    public string text { get { return mText; } set { mText = value ?? ""; } }
}
