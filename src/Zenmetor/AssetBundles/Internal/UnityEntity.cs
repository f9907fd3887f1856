/*
 * Supplies one persistent host component for asset bundle code. Instance returns the cached
 * component, or else the component on a GameObject found by name, or else creates that object and
 * marks it DontDestroyOnLoad.
 */
namespace Zenmetor.AssetBundles.Internal
{
    using UnityEngine;

    public class UnityEntity : MonoBehaviour
    {
        #region Instance

        private static UnityEntity m_instance = null;

        public static UnityEntity Instance
        {
            get
            {
                if (m_instance != null)
                {
                    return m_instance;
                }

                var gameObject = GameObject.Find("Zenmetor.AssetBundles GameObject");
                if (gameObject != null)
                {
                    m_instance = gameObject.GetComponent<ZenmetorAssetBundlesUnityEntity>();

                    return m_instance;
                }

                // The object is created under the same name that is searched for above, so later
                // lookups find it.
                gameObject = new GameObject("Zenmetor.AssetBundles GameObject");
                gameObject.AddComponent<ZenmetorAssetBundlesUnityEntity>();
                GameObject.DontDestroyOnLoad(gameObject);

                m_instance = gameObject.GetComponent<ZenmetorAssetBundlesUnityEntity>();
                // With GUI layout off and the component disabled, Unity does not call its
                // per-frame update methods or run OnGUI layout passes on it.
                m_instance.useGUILayout = false;
                m_instance.enabled = false;

                return m_instance;
            }
        }

        #endregion
    }
}

// To reduce amount of _namespaces by the _clients_ using EP2_324 framework

public class ZenmetorAssetBundlesUnityEntity : Zenmetor.AssetBundles.Internal.UnityEntity
{
}
