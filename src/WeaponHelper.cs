/*
 * Sets up a weapon model on Awake: it finds named dummy transforms for up to two weapons, their
 * magazines and barrels, adds a MotionCapture to each barrel found, and gives each child mesh a
 * kinematic rigidbody and box collider. UnPrepareForPlayer later destroys those physics components
 * but keeps the renderers in the list. Awake must run first, because only Awake fills the list
 * that UnPrepareForPlayer walks.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponHelper : MonoBehaviourExt
{
    /// <summary>
    /// These fields are public, but Awake overwrites them, so values set in the Inspector are
    /// replaced by hierarchy lookups.
    /// </summary>
    public Transform mainDummy1 = null;
    public Transform clipDummy1 = null;
    public Transform mainDummy2 = null;
    public Transform clipDummy2 = null;
    public Transform barrelDummy1 = null;
    public Transform barrelDummy2 = null;
    public MotionCapture clip1MotionCapture = null;
    public MotionCapture clip2MotionCapture = null;

    /// <summary>
    /// Keeps the components added to one child mesh so that they can be removed later.
    /// </summary>
    private struct SubMeshData
    {
        public Rigidbody rigidbody;
        public BoxCollider collider;
        public MeshRenderer renderer;
    }

    private MeshRenderer[] _meshes;
    private List<SubMeshData> _subMeshData = new List<SubMeshData>();


    void Awake()
    {
        mainDummy1 = Util.FindChildInHierarchy( this.transform, "weapon1" );
        mainDummy2 = Util.FindChildInHierarchy( this.transform, "weapon2" );
        clipDummy1 = Util.FindChildInHierarchy( this.transform, "magazine1" );
        clipDummy2 = Util.FindChildInHierarchy( this.transform, "magazine2" );

        // A barrel is searched for under its weapon dummy first, then under its magazine dummy,
        // and stays null if neither has one.
        barrelDummy1 = mainDummy1 != null ? Util.FindChildInHierarchy( mainDummy1, "barrel1" ) : null;
        barrelDummy2 = mainDummy2 != null ? Util.FindChildInHierarchy( mainDummy2, "barrel2" ) : null;
        if ( barrelDummy1 == null && clipDummy1 != null ) barrelDummy1 = Util.FindChildInHierarchy( clipDummy1, "barrel1" );
        if ( barrelDummy2 == null && clipDummy2 != null ) barrelDummy2 = Util.FindChildInHierarchy( clipDummy2, "barrel2" );
        // The capture component goes on the barrel dummy, and with no barrel the field stays null.
        clip1MotionCapture =  barrelDummy1 != null ? barrelDummy1.gameObject.AddComponent<MotionCapture>() : null;
        clip2MotionCapture =  barrelDummy2 != null ? barrelDummy2.gameObject.AddComponent<MotionCapture>() : null;

        
        // The default call skips inactive children, so their meshes get no physics components.
        _meshes = GetComponentsInChildren< MeshRenderer >();
        for ( int i = 0; i < _meshes.Length; ++i )
        {
            _meshes[i].useLightProbes = true;

            SubMeshData smd = new SubMeshData()
            {
                rigidbody = _meshes[i].gameObject.AddComponent< Rigidbody >(),
                collider = _meshes[i].gameObject.AddComponent< BoxCollider >(),
                renderer = _meshes[i]
            };

            _subMeshData.Add( smd );

            smd.renderer.useLightProbes = true;

            // Kinematic, so the added bodies follow the hierarchy and are not moved by gravity or
            // forces.
            smd.rigidbody.isKinematic = true;
        }
    }

    public void UnPrepareForPlayer()
    {
        for ( int i = 0; i < _subMeshData.Count; ++i )
        {
            // SubMeshData is a struct, so this is a copy; it is written back below, and without
            // that store the cleared fields would be lost.
            var smd = _subMeshData[ i ];

            if ( smd.rigidbody != null )
            {
                Destroy( smd.rigidbody );
                // Clearing the fields makes a repeat call skip components that are already
                // destroyed.
                smd.rigidbody = null;
            }

            if ( smd.collider != null )
            {
                Destroy( smd.collider );
                smd.collider = null;
            }

            _subMeshData[ i ] = smd;
        }
    }
}
