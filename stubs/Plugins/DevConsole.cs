// Stand-in for the developer console's inspector attributes: markers only, no console exists.
using System;

namespace DevConsole
{
    [AttributeUsage(AttributeTargets.All)]
    public class ExposePropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute { }
}
