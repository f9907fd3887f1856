namespace Zenmetor.Collections
{
    /// <summary>
    /// Files import this namespace but use nothing from it.
    /// </summary>
    internal static class Placeholder
    {
    }
}
