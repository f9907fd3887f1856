namespace Zenmetor.DynamicContentPipeline
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Xml;
    using UnityEngine;
    using Zenmetor.ABTesting;

    /// <summary>
    /// The remote config: the A/B variant this player is given and, with it, the address of each
    /// pack, read from the config "dlc.xml" on the content server (see CustomConfigs):
    ///   &lt;dlc variant="A"&gt;&lt;pack id="hd_pack" url="hd_pack/index.txt" /&gt;&lt;/dlc&gt;
    /// each url relative to the config. The first read waits for the config;
    /// CheckForUpdates fetches it again in the background, and the answer replaces it on a later
    /// read. Without a server, or while no fetch has succeeded, there is no resolution (every pack
    /// reads as not supported); a failed fetch keeps the last one.
    /// </summary>
    public static class DynamicContent
    {
        private const string CONFIG = "dlc.xml";

        private static ABTestingResolution resolution;
        private static bool fetched;
        private static Task<ABTestingResolution> update;

        public static ABTestingResolution ABTestingResolution
        {
            get
            {
                if (!fetched)
                {
                    fetched = true;
                    if (CustomConfigs.GetUrl(CONFIG) != null)
                    {
                        try
                        {
                            resolution = Fetch();
                        }
                        catch (Exception exception)
                        {
                            Failed(exception);
                        }
                    }
                }
                if (update != null && update.IsCompleted)
                {
                    if (update.IsCompletedSuccessfully)
                    {
                        resolution = update.Result;
                    }
                    else
                    {
                        Failed(update.Exception.InnerException);
                    }
                    update = null;
                }
                return resolution;
            }
        }

        public static void CheckForUpdates()
        {
            if (update == null && CustomConfigs.GetUrl(CONFIG) != null)
            {
                update = Task.Run(() => Fetch());
            }
        }

        private static ABTestingResolution Fetch()
        {
            var xml = new XmlDocument();
            xml.LoadXml(CustomConfigs.Load(CONFIG));

            var configUrl = new Uri(CustomConfigs.GetUrl(CONFIG));
            var data = new Dictionary<string, string>();
            foreach (XmlElement pack in xml.DocumentElement.SelectNodes("pack"))
            {
                data[pack.GetAttribute("id")] = new Uri(configUrl, pack.GetAttribute("url")).AbsoluteUri;
            }
            return new ABTestingResolution(xml.DocumentElement.GetAttribute("variant"), data);
        }

        private static void Failed(Exception exception)
        {
            Debug.LogWarning("[DynamicContent] " + CONFIG + " not fetched: " + exception.Message);
        }

        /// <summary>
        /// The component a scene carries for the pipeline; reads and checks need no frame calls,
        /// so it adds nothing.
        /// </summary>
        public class Impl : MonoBehaviour
        {
        }
    }
}
