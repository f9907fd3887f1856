/*
 * Equippable is an Item subtype that adds no members of its own.
 */
using UnityEngine;

public class Equippable : Item
{
}
