/*
 * Declares a UI element type with no members beyond NUIElement.
 */
using UnityEngine;

public class ScanInfo : NUIElement
{
}
