/*
 * Specializes the generic bundle operation to UnityEngine.Object, passing either a pending
 * AssetBundleRequest or a loaded asset, with its handlers, to the base.
 */
namespace Zenmetor.AssetBundles
{
    using System;
    using UnityEngine;

    public class AssetBundlesOperation : AssetBundlesOperation<UnityEngine.Object>
    {
        // Constructor
        public AssetBundlesOperation(AssetBundleRequest assetBundleRequest, params Action<UnityEngine.Object>[] handlers) : base(assetBundleRequest, handlers)
        {
        }
        
        public AssetBundlesOperation(UnityEngine.Object asset, params Action<UnityEngine.Object>[] handlers) : base(asset, handlers)
        {
        }
    }
}
