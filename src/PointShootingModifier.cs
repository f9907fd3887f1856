/*
 * Reuses the overheat-disabled values unchanged under its own component type.
 */
using UnityEngine;

public class PointShootingModifier : OverheatDisabledModifier { }
