using System.Collections.Generic;

namespace Zenmetor.ABTesting
{
    /// <summary>
    /// The A/B variant this player was given, with the values (URLs by key) that come with it.
    /// </summary>
    public class ABTestingResolution
    {
        public string VariantId { get; private set; }
        public Dictionary<string, string> Data { get; private set; }

        public ABTestingResolution(string variantId, Dictionary<string, string> data)
        {
            VariantId = variantId;
            Data = data;
        }
    }
}
