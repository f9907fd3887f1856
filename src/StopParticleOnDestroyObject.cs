/*
 * Keeps particles emitted at tracked objects only as long as those objects live. Init registers an
 * object with a position, normal, duration and particle count, and Update counts every timer down.
 * Once any entry has expired, been deactivated or lost its destructible, the whole system is
 * cleared and the surviving entries are emitted again. The particle system field has to be
 * assigned before that rebuild runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class StopParticleOnDestroyObject : MonoBehaviour
{
    public ParticleSystem                system = null;
    List<ParticleObject>                _activeObjectsList = new List<ParticleObject>();
    /// <summary>
    /// Lets Update skip the scan when nothing is tracked; it is cleared when a rebuild leaves the
    /// list empty.
    /// </summary>
    bool                                 _active = false;

    class ParticleObject
    {
        public GameObject               activeObject = null;
        public Vector3                  particlePosition = Vector3.zero;
        public Vector3                  particleNormal = Vector3.zero;
        public Destructible             destructible = null;
        public float                    timeLeft = 0f;
        public float                    shockDuration = 0f;
        public int                      numParticles = 0;
    };

    public void Init(GameObject obj, Vector3 position, Vector3 normal, float duration, int particles)
    {
        if (obj != null)
        {
            ParticleObject po = new ParticleObject();

            po.activeObject    = obj;
            po.particlePosition = position;
            po.particleNormal = normal;
            // Looked up once at registration; a null result drops the entry on the next Update.
            po.destructible    = Util.FindComponentInParents<Destructible>(obj);
            po.timeLeft        = duration;
            po.shockDuration   = duration;
            po.numParticles     = particles;
            _activeObjectsList.Add(po);
            _active = true;
        }      
    }

    void Update()
    {
        if (_active)
        {
            for (int i = 0; i < _activeObjectsList.Count; i++)
                _activeObjectsList[i].timeLeft -= Time.deltaTime;
            // One expired entry is enough, since the rebuild rechecks every entry itself.
            for (int i = 0; i < _activeObjectsList.Count; i++)
                if (_activeObjectsList[i].activeObject == null || _activeObjectsList[i].activeObject.activeInHierarchy == false ||
                    _activeObjectsList[i].destructible == null || _activeObjectsList[i].destructible.IsDestroyed() ||
                    _activeObjectsList[i].timeLeft <= 0.0f)
                {
                    CheckAndClearAndCreate();
                    break;
                }
        }
    }

    private void CheckAndClearAndCreate()
    {
        // Clearing also removes the particles of live entries, which is why the survivors are
        // emitted again below.
        system.Clear();
        _activeObjectsList.RemoveAll(po =>
            po.activeObject == null || po.activeObject.activeInHierarchy == false ||
            po.destructible == null || po.destructible.IsDestroyed() ||
            po.timeLeft <= 0.0f
        );

        if (_activeObjectsList.Count > 0)
        {
            // The remaining time becomes the lifetime: with durations 2 and 0.5, the 0.5 entry
            // expires and the other is re-emitted with about 1.5.
            for (int i = 0; i < _activeObjectsList.Count; i++)
                EmitParticles(_activeObjectsList[i].particlePosition, _activeObjectsList[i].particleNormal, _activeObjectsList[i].timeLeft,
                    _activeObjectsList[i].numParticles);
        }
        else
        {
            _active = false;
        }
    }

    private void EmitParticles(Vector3 position, Vector3 normal, float lifetime, int particles)
    {
        // Lifetime and transform belong to the whole system, so they are set right before each
        // Emit.
        system.startLifetime = lifetime;
        system.transform.position = position;
        system.transform.forward = normal;
        system.Emit(particles);
    }
}
