/*
 * Builds a strip of boss plates, one per story mission, by reusing and cloning the BossPlate child
 * and laying the plates out leftwards from x = 0. While shown, the strip scrolls rightwards. An
 * icon's alpha rises from minAlpha to maxAlpha as its plate moves from startAlphaPosition to 0. A
 * plate passing alpha 0.8 becomes current and has its labels typed in. The plate and material
 * lists stay index-aligned, and a plate past x = 2000 is moved behind the leftmost so the strip
 * loops.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RobocopDocumentationPlate : NUIElement
{
    public float speedDocumentMoving = 3f;
    public float plateScaleCoeff = 2.7f;
    public float plateXOffset = 20f;
    public float bossIconScale = 500f;
    public float minAlpha = 0.1f;
    public float maxAlpha = 1f;
    public float startAlphaPosition = -2000f;

    public Color massColor;
    public Color defeatedColor;

    List<Material> _bossIconsMaterials;
    List<Transform> _bossPlates;

    private UIAnimationList _anims = new UIAnimationList(16);

    private bool _showAndUpdate;
    private float _xShift;
    private Transform _currPlate;

    private void Awake()
    {
        _bossIconsMaterials = new List<Material>();
        _bossPlates = new List<Transform>();

        var firstPlate = transform.FindChild("BossPlate");
        if (firstPlate != null && HomeRobocopView.enabledFullRobocop)
    {
            var missionsData = Singleton.data.missions.Values.Where(m => m.IsStory()).ToArray();
     
            if (missionsData != null)
            {
                // The fade texture's colour and alpha are |64 − i|/64: 1 at row 0, 0 at row 64,
                // 63/64 at row 127. Every icon shares it as _DistortionTex.
                var bossFadingTex = new Texture2D(1, 128, TextureFormat.ARGB32, false);
                for (var i = 0; i < 128; i++)
                {
                    bossFadingTex.SetPixel(0, i, Color.white * Mathf.Abs((64f - i) / 64f));
                }
                bossFadingTex.Apply();
                
                _xShift = 0;
                for (int i = 0; i < missionsData.Length; i++)
                {
                    Transform plate = null;
                    if (i == 0)
                    {
                        // The template itself becomes the first plate; later plates are clones.
                        plate = firstPlate;
                    }
                    else
                    {
                        plate = Instantiate(firstPlate) as Transform;
                    }

                    Util.SetParentAndReset(plate, transform);
                    plate.localScale = Vector3.one * plateScaleCoeff;

                    var bossIcon = plate.FindChild("Icon");
                    var bossName = Util.FindComponent<UILabel>(plate, "BossName");
                    var neutralizedLabel = Util.FindComponent<UILabel>(plate, "Neutralized");

                    UIUtil.SetMaterial(bossName, Singleton.nui.effectsManager.fontDistortion);
                    UIUtil.SetMaterial(neutralizedLabel, Singleton.nui.effectsManager.fontDistortion);

                    var bossData = Singleton.data.bosses[missionsData[i].storyBoss];
                    // Narrow bosses use 66% of the width. The main texture is cropped to its
                    // centre by an offset of (1 − 0.66)/2 = 0.17, and the city texture is shifted
                    // the same 0.17.
                    var iconTextureWidthCoef = bossData.isWide ? 1f : 0.66f;
                    bossName.text = Zenmetor.Localization.Strings.GetString(bossData.name);
                    var isCompleted = Singleton.playerInfo.missions.IsMissionCompleted(missionsData[i].id);
                    neutralizedLabel.text = isCompleted ? Zenmetor.Localization.Strings.GetString("NEUTRALIZED") : string.Empty;
                    // Only the first plate starts with visible labels; the others stay transparent
                    // until PlayTextAnimationsForPlate colours them.
                    neutralizedLabel.color = i == 0 ? Color.red : new Color(0,0,0,0);
                    bossIcon.renderer.material.SetTexture("_MainTex", Resources.Load("Bosses/" + bossData.image) as Texture2D);
                    bossIcon.renderer.material.SetTexture("_DistortionTex", bossFadingTex );
                    bossIcon.renderer.material.SetFloat("_Alpha", i == 0 ? maxAlpha : minAlpha);
                    bossIcon.renderer.material.SetTextureOffset("_MainTex", new Vector2((1 - iconTextureWidthCoef) / 2f , 0));
                    bossIcon.renderer.material.SetTextureScale("_MainTex", new Vector2(iconTextureWidthCoef, 1));
                    bossIcon.renderer.material.SetTextureOffset("_CityTex", new Vector2(bossData.isWide ? 0f : 0.17f, 0));
                    bossIcon.renderer.material.SetTextureScale("_CityTex", new Vector2(iconTextureWidthCoef, 1));

                    bossIcon.renderer.material.SetColor("_MassColor", isCompleted ? defeatedColor : massColor);
                    bossName.color = i == 0 ? isCompleted ? defeatedColor : massColor : new Color(0, 0, 0, 0);

                    bossIcon.localScale = new Vector3(bossIconScale * iconTextureWidthCoef, bossIconScale, 0);

                    // Each plate is centred plateXOffset plus half its width left of the running
                    // edge, which then moves on by the same amount. With defaults, a wide plate is
                    // 1350 wide, so the first lands at −695 and the edge at −1390. A narrow plate
                    // (891 wide) after it lands at −1855.5, moving the edge to −2321.
                    _xShift -= plateXOffset + bossIconScale * plateScaleCoeff * iconTextureWidthCoef / 2f;

                    Util.SetLocalX(plate, _xShift);

                    _xShift -= plateXOffset + bossIconScale * plateScaleCoeff * iconTextureWidthCoef / 2f;

                    _bossPlates.Add(plate);
                    _bossIconsMaterials.Add(bossIcon.renderer.material);
                }
            }
        }
        _showAndUpdate = false;
    }

    void Update()
    {
        if (_showAndUpdate)
        {
            var deltaMove = Vector3.right * Time.deltaTime * speedDocumentMoving;

            for (int i = 0; i < _bossPlates.Count; i++ )
            {
                _bossPlates[i].localPosition += deltaMove;
                
                // Alpha is interpolated by x/startAlphaPosition: with defaults, x = −500 gives 1 −
                // 0.25·0.9 = 0.775. Plates at x ≥ 0 keep their last alpha.
                if (_bossPlates[i].localPosition.x > startAlphaPosition)
                {
                    if (_bossPlates[i].localPosition.x < 0)
                    {
                        var alpha = Mathf.Lerp(maxAlpha, minAlpha, Mathf.Abs(_bossPlates[i].localPosition.x / startAlphaPosition));
                        _bossIconsMaterials[i].SetFloat("_Alpha", alpha);

                        // With defaults, alpha passes 0.8 near x = −444. The _currPlate check
                        // fires the text animation once per plate.
                        if (alpha > 0.8f && _currPlate != _bossPlates[i])
                        {
                            _currPlate = _bossPlates[i];
                            PlayTextAnimationsForPlate(_currPlate);
                        }
                    }
                }
            }

            // Keeps _xShift marking the strip's moving left edge for MoveFirstPlateToEnd.
            _xShift += deltaMove.x;
            // The first entry stays the rightmost plate, since plates are placed and appended
            // leftwards.
            if (_bossPlates.First().localPosition.x > 2000f)
            {
                MoveFirstPlateToEnd();
            }
        }
    }

    private void MoveFirstPlateToEnd()
    {
        var firstMaterial = _bossIconsMaterials.First();
        firstMaterial.SetFloat("_Alpha", minAlpha);

        var firstTransform = _bossPlates.First();
        var firstIcon = firstTransform.FindChild("Icon");
        
        // localScale.x already includes the width coefficient, so the spacing matches Awake.
        _xShift -= plateXOffset + plateScaleCoeff * firstIcon.localScale.x / 2f;
        Util.SetLocalX(firstTransform, _xShift);
        _xShift -= plateXOffset + plateScaleCoeff * firstIcon.localScale.x / 2f;

        // Plate and material are rotated together so Update's indices still match.
        _bossPlates.Remove(firstTransform);
        _bossPlates.Add(firstTransform);
        _bossIconsMaterials.Remove(firstMaterial);
        _bossIconsMaterials.Add(firstMaterial);

        // Hides the text until the plate's typing animation plays again.
        var labelList = firstTransform.GetComponentsInChildren<UILabel>();
        if (labelList != null)
        {
            for (var i = 0; i < labelList.Length; i++)
            {
                labelList[i].color = new Color(0, 0, 0, 0);
            }
        }
    }

	public void PlayAnimations(bool show)
	{
        _showAndUpdate = show;
	}

    private void PlayTextAnimationsForPlate(Transform plate)
    {
        // Stops the previous plate's typing before starting new animations.
        _anims.StopAndClear();

        var bossName = Util.FindComponent<UILabel>(plate, "BossName");
        var neutralizedLabel = Util.FindComponent<UILabel>(plate, "Neutralized");

        // The name turns defeatedColor when the neutralized label has text, which Awake sets only
        // for completed missions.
        bossName.color = neutralizedLabel.text != string.Empty ? defeatedColor : massColor;
        neutralizedLabel.color = Color.red; 

        _anims.Add(bossName.gameObject.AddComponent<UIAnimationTypingText>().Setup(0, 0.5f, Interpolators.EasingType.Linear));
        _anims.Add(neutralizedLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.2f, 0.5f, Interpolators.EasingType.Linear));
        
        _anims.Play();
    }
}
