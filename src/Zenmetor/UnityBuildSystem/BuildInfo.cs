using UnityEngine;

namespace Zenmetor.UnityBuildSystem
{
    /// <summary>
    /// What the build system stamps into a build: the store version and the tag of this build.
    /// </summary>
    public static class BuildInfo
    {
        public static string bundleVersion
        {
            get { return Application.version; }
        }

        public static string buildTag
        {
            get { return "local"; }
        }
    }
}
