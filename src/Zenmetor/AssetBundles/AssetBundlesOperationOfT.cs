namespace Zenmetor.AssetBundles
{
    using System;
    using System.Collections;
    using UnityEngine;
    using Zenmetor.AssetBundles.Internal;

    /// <summary>
    /// An asset on its way out of a bundle. The handlers get it once it is loaded: at once for an
    /// asset already at hand, or on the frame the engine's request is done.
    /// </summary>
    public class AssetBundlesOperation<T> where T : UnityEngine.Object
    {
        private readonly Action<T>[] handlers;

        public AssetBundlesOperation(AssetBundleRequest assetBundleRequest, params Action<T>[] handlers)
        {
            this.handlers = handlers;
            UnityEntity.Instance.StartCoroutine(Wait(assetBundleRequest));
        }

        public AssetBundlesOperation(T asset, params Action<T>[] handlers)
        {
            this.handlers = handlers;
            Complete(asset);
        }

        private IEnumerator Wait(AssetBundleRequest request)
        {
            yield return request;
            Complete(request.asset as T);
        }

        private void Complete(T asset)
        {
            foreach (var handler in handlers)
            {
                handler(asset);
            }
        }
    }
}
