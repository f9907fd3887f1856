// Stand-in for the analytics SDK's event kinds Zenmetor.Plugins.AAnalytics.EventType: the game only names the type in aliases.
namespace Zenmetor.Plugins.AAnalytics
{
    public enum EventType { }
}
