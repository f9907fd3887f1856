/*
 * Test behaviour that spawns copies of a prefab in front of the main camera, one on Awake and more
 * through two on-screen buttons.
 */
using UnityEngine;

public class TestLoading : MonoBehaviour
{
    public GameObject modelToLoad = null;
    public float SpawnRadius = 10.0f;

    public void Awake()
    {
        AddBot();
    }

    private void AddBot()
    {
        // The centre is 2 × SpawnRadius ahead; with the default 10 that is 20 units, and the
        // jitter below moves it up to 10 units in any direction, so spawns land 10 to 30 units
        // along forward.
        Vector3 pos = Camera.main.transform.position + Camera.main.transform.forward * SpawnRadius * 2.0f;
        // Each spawn faces back toward the camera.
        Quaternion look = Quaternion.LookRotation( -Camera.main.transform.forward );

        pos += Random.insideUnitSphere * SpawnRadius;

        // Needs modelToLoad to be set, and the returned object is not kept.
        GameObject go = (GameObject)GameObject.Instantiate( modelToLoad, pos, look );
    }

    private void OnGUI()
    {
        if ( GUI.Button( new Rect( 10f, 10f, 150f, 100f ), "Add Bot" ) )
        {
            AddBot();
        }

        if ( GUI.Button( new Rect( 10f, 120f, 150f, 100f ), "Add 20 Bots" ) )
        {
            for ( int i = 0; i < 20; ++i)
            {
                AddBot();
            }
        }

    }
}
