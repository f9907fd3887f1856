/*
 * A serializable record of a component name, one of its fields and a new value, all held as
 * strings.
 */
using System;

[Serializable]
public class FieldModification
{
    public string field = null;
    public string component = null;
    public string value = null;
}
