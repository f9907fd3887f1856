/*
 * Test behaviour that flips one animator parameter whenever Util.DoRarely fires for the set
 * period, toggling either the speed float between 0 and 1 or the HoldWeapon bool.
 */
using UnityEngine;

public class TestEnemy : MonoBehaviour
{
    public RuntimeAnimatorController controllerToAssign = null;
    public bool setFloat = false;

    private Animator _animator = null;
    private bool _currentState = false;
    public float period = 1.0f;
    public void Awake()
    {
        // Needs an Animator on this object, and the next lines fail without one.
        _animator = this.gameObject.GetComponent< Animator >();
        _animator.applyRootMotion = false;
        // Instantiating a copy gives this Animator its own controller instance instead of the
        // shared asset, and controllerToAssign must be set.
        _animator.runtimeAnimatorController = (RuntimeAnimatorController)GameObject.Instantiate(controllerToAssign);
    }
    public void Update()
    {
        if ( Util.DoRarely( this, "SetState", this.period ) )
        {
            _currentState = !_currentState;
            if ( setFloat )
            {
                _animator.SetFloat( "speed", _currentState? 1.0f : 0.0f );
            }
            else
            {
                _animator.SetBool( "HoldWeapon", _currentState );
            }
        }
    }
}
