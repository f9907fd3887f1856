// Stand-ins for namespaces the game only imports (ads, level-building and sound libraries, parts of the maker's framework):
// nothing in them is used, so each holds an empty placeholder.
namespace GoogleMobileAds.Api { internal static class Placeholder { } }
namespace ProBuilder2.Common { internal static class Placeholder { } }
namespace SoundManagerLibrary { internal static class Placeholder { } }
namespace Zenmetor.Plugins.AOAnalytics { internal static class Placeholder { } }
namespace Zenmetor.Space { internal static class Placeholder { } }
namespace ZenmetorFramework { internal static class Placeholder { } }
namespace Zenmetor.Personalization { internal static class Placeholder { } }
