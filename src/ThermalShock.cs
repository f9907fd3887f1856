/*
 * Subclass of DestructibleElementalShock that adds no members of its own.
 */
using UnityEngine;

public class ThermalShock : DestructibleElementalShock
{
}
