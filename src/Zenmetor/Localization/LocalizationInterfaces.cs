/*
 * A locale-change callback, a source of named streams, and the places that localization resources
 * can come from.
 */
using System.IO;

namespace Zenmetor.Localization
{
    public interface ILocaleListener
    {
        void HandleLocaleChanged( string locale );
    }

    public interface IStreamGetter
    {
        Stream GetStream( string name );
    }
}

namespace Zenmetor.Localization.Config
{
    public enum ResourceSource
    {
        /// <summary>
        /// None is zero, so it is the default when no source is set.
        /// </summary>
        None = 0,
        Resources = 1,
        AssetBundle = 2,
        StreamingAssets = 3,
        AssetBundles = 4,
    }
}
