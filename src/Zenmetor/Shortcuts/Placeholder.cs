namespace Zenmetor.Shortcuts
{
    // Files import this namespace but use nothing from it.
    internal static class Placeholder
    {
    }
}
