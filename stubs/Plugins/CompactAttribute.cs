// Stand-in for the inspector extension's [Compact] attribute, which only changes how the editor draws a field.
using System;

[AttributeUsage(AttributeTargets.Field)]
public sealed class CompactAttribute : Attribute { }
