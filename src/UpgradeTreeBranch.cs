/*
 * Draws the link between a parent and a child upgrade plate as a stretched texture with a runner
 * sprite that travels along it. Init stores both plates and sets the fill without animation.
 * Reposition must run once both plates are placed, to fit the link's length, angle and runner
 * timing. Later UpdateState calls play the fill animation and a sound when the link becomes
 * filled.
 */
using UnityEngine;

public class UpgradeTreeBranch : NUIElement
{
	private UITexture _branch;
	private UISprite _runner;
	private UpgradeTreeNodePlate _nodeFrom;
	private UpgradeTreeNodePlate _nodeTo;
	public Material branchFullMaterial;
	public Material branchEmptyMaterial;
	private Transform _from;
	private Transform _to;
	private UIAnimation _branchFill;
	private UIAnimation _branchBlink;
	private UIAnimation _branchBlink2;
	private bool _filled;
	private bool _fxPlayed;
	private float _scale;

	private bool _runnerAnimationEnabled;

	UIAnimationList _runnerFast = new UIAnimationList(2);
	UIAnimationList _runnerSlow = new UIAnimationList(2);

	public void Init(UpgradeTreeNodePlate from_, UpgradeTreeNodePlate to_)
	{
		_nodeFrom = from_;
		_nodeTo = to_;
		_from = from_.transform;
		_to = to_.transform;

		UpdateState(true);

		// Whether the runner loop runs is read from the quality setting once, at Init.
		_runnerAnimationEnabled = Singleton.quality.AdvancedUIAnimations;
	}

	private void Awake()
	{
		this.GetComponent(ref _branch, "Branch");
		this.GetComponent(ref _runner, "Runner");

		_branchFill = UIAnimationUtil.GetUIAnimationById(_branch, "fill");
		_branchBlink = UIAnimationUtil.GetUIAnimationById(_branch, "blink");
		_branchBlink2 = UIAnimationUtil.GetUIAnimationById(_branch, "blink2");

		UIAnimationUtil.GetAllUIAnimationsById(_runner, "fast", (UIAnimation a) => _runnerFast.Add(a));
		UIAnimationUtil.GetAllUIAnimationsById(_runner, "slow", (UIAnimation a) => _runnerSlow.Add(a));
	}

	public void Reposition()
	{
		// Length is the centre distance minus both half-widths, plus 8 units of overlap per unit
		// of each plate's scale. The texture's base length is 60, so distance 300, widths 100 and
		// 100 and scales 1 and 1 give length 216 and scale 3.6.
		float offset = (_nodeFrom.width + _nodeTo.width) / 2;
		float length = Vector3.Distance(_from.localPosition, _to.localPosition) - offset + 8 * (_nodeFrom.scale + _nodeTo.scale);
		_scale = length / 60f;
		cachedTransform.localScale = new Vector3(_scale, 1f);
		// The runner's x scale is divided by the link scale so it keeps a width of 32. Runner
		// durations grow with the scale so its speed along the link stays the same.
		Util.SetScaleX(_runner.cachedTransform, 32f / _scale);
		_runnerFast.ForEach((UIAnimation a) => a.duration = 0.3f * _scale);
		_runnerSlow.ForEach((UIAnimation a) => a.duration = 0.5f * _scale);
		// Places the link at the middle of its visible span, measured from the parent plate's
		// centre along the link direction.
		transform.localPosition = _from.localPosition + (_to.localPosition - _from.localPosition).normalized * ((_nodeFrom.width + length) / 2 - _nodeFrom.scale * 8);
		Util.SetLocalZ(transform,0f);
		float angle = Mathf.Atan2(_to.localPosition.y - _from.localPosition.y, _to.localPosition.x - _from.localPosition.x) * 180 / Mathf.PI;
		transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));

	}

	public void UpdateState()
	{
		UpdateState(false);
	}

	private void UpdateState(bool fromInit)
	{
		// A link counts as filled when either end is upgraded. The fill animation plays only when
		// a later update turns it filled, never during Init.
		bool filled = _nodeFrom.state == UpgradeTreeNodePlate.State.Upgraded || _nodeTo.state == UpgradeTreeNodePlate.State.Upgraded;
		if (_filled != filled)
		{
			_branch.material = filled ? branchFullMaterial : branchEmptyMaterial;
			_filled = filled;
			if (_filled && !fromInit) PlayFillAnimation(0f);
		}
	}

    public void PlayFillAnimation(float delay)
    {
        _branchFill.Play();
        _branchBlink.Play();
        // When the fill finishes, the first blink gives way to the second blink and the slow
        // runner.
        _branchFill.onFinish = () =>
        {
            _branchBlink.Stop();
            _branchBlink2.Play();
            _runnerSlow.Play();
        };

        var sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_node_lightsup");
        if (sound != null)
        {
            sound.Play();
            sound.Dispose();
        }
    }

	private void Update()
	{
		// A sweep moving at 300 units per second wraps every 1000 units and fires the fast runner
		// once per cycle as it passes the link's local x. Links further right fire later, so
		// runners ripple across the tree. Example: x 450 fires at 1.5 s, then every 3.33 s. No run
		// is started while the fill or slow runner is playing.
		if (!_runnerAnimationEnabled) return;
		var pos = Mathf.Repeat(cachedTransform.localPosition.x, 1000);
		var time = (Time.time * 300) % 1000;
		if (time < pos)
		{
			_fxPlayed = false;
		} else if (time > pos && !_fxPlayed)
		{
			_fxPlayed = true;
			if (!_branchFill.isPlaying && !_runnerSlow.IsPlaying())
			{
				_runnerFast.Play();
			}
		}
	}

	public override void Remove()
	{
		// Stops every animation before the element is removed.
		_branchFill.Stop();
		_branchBlink.Stop();
		_branchBlink2.Stop();

		_runnerFast.StopAndClear();
		_runnerSlow.StopAndClear();

		base.Remove();
	}
}
