using UnityEngine;
using System;

// Attribute classes to represent metadata that can be used by ReadStringsCode.cs script.

/// <summary>
/// Localize this field.
/// </summary>
[AttributeUsage( AttributeTargets.Field )]
public class LocalizeAttribute: Attribute
{}

/// <summary>
/// Attempt to localize this member or any of its children through its property names 
/// <para>Filters based off of property names (ignores public keywords, etc)</para>
/// <para>PropertyInfo.name.Contains(filter) will enable localization of the property</para>
/// </summary>
[AttributeUsage( AttributeTargets.Field|AttributeTargets.Property )]
public class LocalizeByPropertyNameAttribute: Attribute
{}

/// <summary>
/// Localize all member names that match the class's filter if this class is accepted.
/// <para>See LocalizeByPropertyNameAttribute to determine the parent families accepted</para>
/// </summary>
[AttributeUsage( AttributeTargets.Class )]
public class LocalizeAllPropertiesByNameAttribute: Attribute
{}
