/*
 * Base for character behaviours: Awake caches the Character component on the same GameObject, and
 * subclasses override the empty Unity callbacks.
 */
using UnityEngine;

public class CharacterComponent : MonoBehaviourExt {

    protected Character _character;

    protected virtual void Awake() {

        LogTo("Char.Component");

        _character = GetComponent<Character>();
    }

    protected virtual void Start() {
    }

    protected virtual void Update() {

    }

    protected virtual void LateUpdate() {

    }

    protected virtual void OnDestroy() {

    }
}
