/*
 * Hosts the home-screen robot. It spawns the model for the equipped costume, points
 * HomeRobocopCamera at its head and re-arms it with the equipped weapon. SetCameraPos switches
 * between the standard and full views. In full view, NGUI press and drag events reach this object:
 * drags spin the robot with decaying momentum, and a short, small press hides it through
 * HomeScreen. Outside full view, LateUpdate eases the robot back to its spawn rotation.
 */
using UnityEngine;

public class HomeRobocopView : MonoBehaviour
{
	public static bool enabledFullRobocop = true;
	/// <summary>
	/// Compared with a squared distance, so a tap must stay within 24 local units of its start (24²
	/// = 576) and last under 0.7 s.
	/// </summary>
	private const float MaxSqrMagnitudeToLookLikeTap = 576f;
    private const float MaxPressDurationToLookLikeTap = 0.7f;
	
	/// <summary>
	/// Finds the active HomeScreen on first use and caches it; the lookup repeats while none
	/// exists.
	/// </summary>
	private HomeScreen _homeScreen
	{
		get
		{
			if (_home == null)
			{
				_home = Singleton.nui.windowManager.FindActiveWindowOfType<HomeScreen>();	
			}

			return _home;
		}
	}
	
	public Transform homeAnchor;
	public Transform robocopAnchor;

	public HomeRobocopCamera robocopCamera;
	public HomeRobocop robocop;
	public UIPanel backPanel;

    public ParticleSystem smoke;
    public ParticleSystem atmospherics;
	
	private CostumeData _costumeCached;

	public Transform viewPosition;
	private HomeScreen _home;

    void Awake()
    {
		Singleton.playerInfo.costumes.onCostumeEquipped += OnCostumeEquipped;

        if (smoke != null)
        {
            smoke.gameObject.SetActive(Singleton.quality.smokeInMainMenu);
        }
        
        if (atmospherics != null)
        {
            atmospherics.gameObject.SetActive(Singleton.quality.smokeInMainMenu);
        }
        
        // The resting position is stored, then the plate starts displaced by documentationShift,
        // its hidden position.
        _baseDocumentationPos = robocopDocumentationPlate.transform.localPosition;
        robocopDocumentationPlate.transform.localPosition += new Vector3(documentationShift.x, documentationShift.y, 0);

        ReloadRobocop();

        // Converts NGUI touch pixels into local units for the tap threshold.
        _screenPointToLocal = new Vector2(UIUtil.PixelsToLocal(), UIUtil.PixelsToLocal());
	}

	public void ShowRobocop(bool show)
	{
		robocopCamera.gameObject.SetActive(show);
		robocop.gameObject.SetActive(show);
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
		{
			Singleton.playerInfo.costumes.onCostumeEquipped -= OnCostumeEquipped;
		}
	}

	void OnCostumeEquipped(string costume)
	{
		CheckReloadRobocop();
	}

	void CheckReloadRobocop()
	{
		// Re-equipping the same costume keeps the current model.
		if (_costumeCached != Singleton.playerInfo.costumes.GetEquippedCostumeData())
		{
			ReloadRobocop();
		}
	}

	void ReloadRobocop()
	{
		if (robocop != null)
		{
			Destroy(robocop.gameObject);
		}
				
		_costumeCached = Singleton.playerInfo.costumes.GetEquippedCostumeData();
        var model = _costumeCached.CreateHomeModel();

		Util.SetParentAndReset(model.transform, robocopAnchor);
		robocop = Util.GetOrAddComponent<HomeRobocop>(model);
		// LateUpdate eases back to this rotation outside full view.
		_baseRobocopRotation = model.transform.rotation;

		LookAtRobocop(homeAnchor);
	}

	public void LookAtRobocop(Transform newpos)
	{
		// Reapplying the weapon here also arms a freshly loaded model.
		robocopCamera.SetAnchor(newpos,robocop.GetHead());

        if (enabledFullRobocop)
        {
            robocop.GiveWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());
        }
	}

	private bool _fullView = false;
    private Quaternion _baseRobocopRotation;

    private bool _isPressed = false;
    private bool _isTapping = false;
    private float _pressTime = 0;
    private float _spinLeft;

    public float TimeBeforeHideAll = 10f;

    public void SetCameraPos(bool standard)
	{
        _fullView = !standard;

        LookAtRobocop(standard ? homeAnchor : viewPosition);

		ShowDocumentationPlate(_fullView);

	    // NGUI copies every event to genericEventHandler, which is how OnPress and OnDrag reach
	    // this object. Clearing it stops them.
	    UICamera.genericEventHandler = _fullView ? gameObject : null;
    }

    public float GetPressDuration()
    {
        return _isPressed ? TimeControl.realTime - _pressTime : 0;
    }

    public Vector2 leftShift = Vector2.zero;
    public Vector2 rightShift = Vector2.zero;
    public Vector2 upShift = Vector2.zero;
    public Vector2 downShift = Vector2.zero;
    public Vector2 documentationShift = Vector2.zero;

    public float dragSpeed = 0.01f;
    public float rotationDamping = 10.0f;
    public float swipeDamping = 10.0f;

    /// <summary>
    /// A release hides the full view only if the press still counted as a tap.
    /// </summary>
    private void OnPress(bool isPressed)
    {
        if (!_fullView) return;

        if (isPressed)
        {
            ProcessTouch(true);
        }
        else
        {
            if (_isTapping)
            {
                if (_homeScreen != null)
                {
                    _homeScreen.HideFullRobocop();
                }

                _isTapping = false;
            }

            _totalDelta = Vector2.zero;
            _isPressed = false;
        }
    }

    private Vector2 _screenPointToLocal;
    
    private Vector2 _pressTouchPos = Vector2.zero;
    private Vector2 _totalDelta = Vector2.zero;
    private float _lastPosTime = 1;
    private float _lastTouchSign = 1;

    private void OnDrag(Vector2 drag)
    {
        if (!_fullView) return;

        ProcessTouch(false);
        // Each drag replaces the remaining spin rather than adding to it, against the drag
        // direction: drag.x = 30 with dragSpeed 0.01 gives spin 0.3 and sign -1.
        _spinLeft = Mathf.Abs(drag.x*dragSpeed);
        _lastTouchSign = -Mathf.Sign(drag.x);
    }
    
    private void ProcessTouch(bool isFirst)
    {
        var currentTouch = UICamera.currentTouch;
        var pointer = Vector2.Scale(currentTouch.pos, _screenPointToLocal);
        var currTime = TimeControl.realTime;
        var pressDur = GetPressDuration();

        if (isFirst)
        {
            // A repeated press keeps the first press time, so the duration limit counts from it.
            if (!_isPressed)
            {
                _pressTime = currTime;
            }

            _pressTouchPos = pointer;
            _totalDelta = Vector2.zero;
            _isPressed = true;
            _isTapping = true;
        }
        else
        {
            _totalDelta = _pressTouchPos - pointer;
            if (_isTapping)
            {
                // Once the touch stops looking like a tap, it stays so until the next press.
                _isTapping = _totalDelta.sqrMagnitude < MaxSqrMagnitudeToLookLikeTap && pressDur < MaxPressDurationToLookLikeTap;
            }
        }
             
        _lastPosTime = currTime;
    }

    void LateUpdate()
    {
        if (!_fullView)
        {
            _spinLeft = 0;
            robocop.transform.rotation = Quaternion.Lerp(robocop.transform.rotation, _baseRobocopRotation, Time.deltaTime * rotationDamping);
            
            return;
        }

        if (_spinLeft > 0)
        {
            // Each frame removes a share of deltaTime*swipeDamping: at 0.02 s and damping 10, 20%
            // goes, so 0.3 becomes 0.24. A share of 1 or more empties it at once.
            var deltaY = Mathf.Lerp(0f, _spinLeft, Time.deltaTime * swipeDamping);

            if (robocop != null)
            {
                robocop.transform.RotateAround(Vector3.up, _spinLeft*_lastTouchSign);
            }

            _spinLeft -= deltaY;

            // Exponential decay never reaches zero, so near-zero values snap to 0.
            if (_spinLeft <= 0 || Mathf.Approximately(_spinLeft, 0))
            {
                _spinLeft = 0;
            }
        }
    }

	public RobocopDocumentationPlate robocopDocumentationPlate;

    private Vector2 _baseDocumentationPos = Vector2.zero;

    UIAnimationList _anims = new UIAnimationList(16);
	/// <summary>
	/// Each move starts from the plate's current position, so switching views mid-slide continues
	/// smoothly. The plate's scrolling starts or pauses with it.
	/// </summary>
	private void ShowDocumentationPlate(bool show)
	{
        _anims.Clear();

		if (show)
        {
			_anims.Add(robocopDocumentationPlate.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(
				robocopDocumentationPlate.transform.localPosition, 
				_baseDocumentationPos, 0, 1, Interpolators.EasingType.Linear));

			robocopDocumentationPlate.PlayAnimations(true);
        }
		else
		{
			_anims.Add(robocopDocumentationPlate.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(
				robocopDocumentationPlate.transform.localPosition, 
                _baseDocumentationPos + documentationShift,
                    0, 1, Interpolators.EasingType.Linear));
			
			robocopDocumentationPlate.PlayAnimations(false);
        }
		
		_anims.Play();
	}
    
}
