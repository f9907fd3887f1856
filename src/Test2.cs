/*
 * A subclass of Test that adds no members of its own.
 */
using UnityEngine;

public class Test2 : Test {
}
