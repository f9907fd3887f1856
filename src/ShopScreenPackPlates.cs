/*
 * Builds a pack preview: a main plate with one text row per non-exclusive item, stacked downward,
 * and an optional second plate for an exclusive item. Both background widgets are sized to their
 * stacked height, and the combined item list is passed to a ListItemsOnCamera. Row objects are
 * cloned from the first row found in Awake and are reused across calls. Each row setup queues
 * scale and typing animations in the shared animation list, which SetPackContent stops before
 * rebuilding and PlayAppearAnimation plays at the end.
 */
using System.Collections.Generic;
using Zenmetor.Localization;
using UnityEngine;

public class ShopScreenPackPlates : MonoBehaviour
{
  public GameObject itemsListTransform;

  GameObject _packContent;
  GameObject _exclusiveItemParent;
  UIWidget _packBackWidget;
  UIWidget _exclusiveItemBackWidget;
  Transform _exclusiveString;

  /// <summary>
  /// Row pool; element 0 is the clone template, and the pool only grows.
  /// </summary>
  List<GameObject> _rightStringsInPack = new List<GameObject>();
  ListItemsOnCamera _itemsOnCamera;

  /// <summary>
  /// Shared by row setup and PlayAppearAnimation; StopAllAnimations stops and empties it.
  /// </summary>
  UIAnimationList _anims = new UIAnimationList(16);

  void Awake()
  {
    _itemsOnCamera = Util.FindChild(itemsListTransform, "PackContentList").GetComponent<ListItemsOnCamera>();

    _packContent = Util.FindChild(this, "PackContent");
    Util.GetComponent(this, ref _packBackWidget, "PackContent/Back");
    
    GameObject rightString = Util.FindChild(_packContent, "ItemString");
    // A pack that needs rows clones element 0, so the "ItemString" template must exist under
    // PackContent.
    if(rightString != null)
    {
      _rightStringsInPack.Add(rightString);
    }

    _exclusiveItemParent = Util.FindChild(this, "ExclusiveItem");
    _exclusiveString = Util.FindChild(this, "ExclusiveItem/ItemString").transform;
    Util.GetComponent(this, ref _exclusiveItemBackWidget, "ExclusiveItem/Back");
  }

  public void SetPackContent(bool visible, PackShopItem packShopItem)
  {
    _packContent.SetActive(visible);
    _itemsOnCamera.gameObject.SetActive(visible);
    itemsListTransform.SetActive(visible);

    if(visible)
    {
      // Stops animations left from previous content before new ones are queued.
      StopAllAnimations();

      if(packShopItem != null)
      {
        // Every row is hidden first and only non-exclusive entries show theirs again, so extra
        // rows left from a larger pack stay hidden.
        for(int i = 0; i < _rightStringsInPack.Count; i++)
        {
          _rightStringsInPack[i].SetActive(false);
        }

        CommonShopItem exclusiveShopItem = null;
        ShopPackData exclusiveShopPack = null;

        List<ShopPackData> items = ShopPackData.GetPackById(packShopItem.id);

        //create more string if needed
        int needMoreStrings = items.Count - _rightStringsInPack.Count;
        for(int i = 0; i < needMoreStrings; i++)
        {
          GameObject go = GameObject.Instantiate(_rightStringsInPack[0]) as GameObject;
          
          go.transform.parent = _packContent.transform;
          go.transform.localPosition = Vector3.zero;
          go.transform.localScale = Vector3.one;

          _rightStringsInPack.Add(go);
        }

        List<CommonShopItem> listItems = new List<CommonShopItem>();
        List<string> listItemsNames = new List<string>();

        // Starts with a 5-unit top margin; each row goes at -packHeight and then adds its height
        // plus 5, so two 20-unit rows sit at -5 and -30 and packHeight ends at 55.
        float packHeight = 5;

        //fill rightPacks
        for(int i = 0; i < items.Count; i++)
        {
          // The cast can yield null; the row is still shown, but the item is left out of the
          // camera list.
          var shopItem = Singleton.shopData.GetShopItem(items[i].item) as CommonShopItem;
          // An isExclusive value of 1 marks the exclusive entry; if several entries are marked,
          // the last one wins and its row is not used.
          if(items[i].isExclusive != 1)
          {
            _rightStringsInPack[i].SetActive(true);
            float curHeight = SetItemString(shopItem, items[i], _rightStringsInPack[i].transform);

            _rightStringsInPack[i].transform.localPosition = new Vector3(5, -packHeight, -10);
            packHeight += curHeight + 5;

            if(shopItem != null)
            {
              listItems.Add(shopItem);
              string addStr = shopItem.name + (items[i].amount > 1 ? string.Format(" (x{0})", items[i].amount) : string.Empty);
              listItemsNames.Add(addStr);
            }
          }
          else
          {
            exclusiveShopItem = shopItem;
            exclusiveShopPack = items[i];
          }
        }

        //catch exclusiveItem
        float exclusiveHeight = packHeight + 10;

        float exclusiveItemHeight = 5;
        // The plate is shown whenever an exclusive entry exists, even if its shop item was not
        // found.
        if(exclusiveShopItem != null || exclusiveShopPack != null)
        {
          _exclusiveItemParent.SetActive(true);

          int tier = -1;

          float curHeight = SetItemString(exclusiveShopItem, exclusiveShopPack, _exclusiveString.transform, out tier);
          
          UILabel label1 = _exclusiveItemParent.transform.FindChild("CenterLabel1/Label1").GetComponent<UILabel>();
          // The header label, the row and the tier-0 label each step down by the row height plus
          // 5; with a 20-unit row they sit at -5, -30 and -55, and the total reaches 80.
          label1.transform.parent.localPosition = new Vector3(15, -exclusiveItemHeight, -10);
          exclusiveItemHeight += curHeight + 5;

          _exclusiveString.localPosition = new Vector3(5, -exclusiveItemHeight, -10);
          exclusiveItemHeight += curHeight + 5;

          UILabel label2 = _exclusiveItemParent.transform.FindChild("CenterLabel2/Label2").GetComponent<UILabel>();
          if(tier == 0)
          {
            label2.gameObject.SetActive(true);
            label2.transform.parent.localPosition = new Vector3(15, -exclusiveItemHeight, -10);
            exclusiveItemHeight += curHeight + 5;
          }
          else
          {
            label2.gameObject.SetActive(false);
          }

          if(exclusiveShopItem != null)
          {
            listItems.Add(exclusiveShopItem);
            // NGUI colour tags make the "EXCLUSIVE" prefix red and the item name white.
            string addStr = string.Format("{0}{1} ", UIUtil.ToNGUIString(Color.red), Strings.GetString("EXCLUSIVE")) + UIUtil.ToNGUIString(Color.white) + exclusiveShopItem.name + (exclusiveShopPack.amount > 1 ? string.Format(" (x{0})", exclusiveShopPack.amount) : string.Empty);
            listItemsNames.Add(addStr);
          }
        }
        else
        {
          _exclusiveItemParent.SetActive(false);
        }

        UIUtil.SetSize(_packBackWidget, UIUtil.GetWidth(_packBackWidget), packHeight);
        // activeInHierarchy also depends on this object's parents, so the exclusive layout is used
        // only while the whole plate is active.
        if(!_exclusiveItemParent.activeInHierarchy)
        {
          // Main plate only: its rows grow downward from its origin, so shifting it up by half its
          // height centres it.
          Util.SetLocalY(_packContent.transform, packHeight/2);
        }
        else
        {
          UIUtil.SetSize(_exclusiveItemBackWidget, UIUtil.GetWidth(_exclusiveItemBackWidget), exclusiveItemHeight);
          // Both plates are centred around half their summed heights: with packHeight 55,
          // exclusiveHeight 65 and exclusiveItemHeight 80, halfHeight is 72.5, the main plate goes
          // to -17.5 and the exclusive plate to 72.5.
          float halfHeight = (exclusiveItemHeight + exclusiveHeight) / 2;
          Util.SetLocalY(_packContent.transform, packHeight - halfHeight);
          Util.SetLocalY(_exclusiveItemParent.transform, exclusiveItemHeight + exclusiveHeight - halfHeight);
        }

        _itemsOnCamera.SetItemsToCamera(listItems, listItemsNames);

        PlayAppearAnimation(0);
      }
    }
    else
    {
      _exclusiveItemParent.SetActive(false);
    }
  }

  /// <summary>
  /// Overload for rows where the tier is not needed.
  /// </summary>
  float SetItemString(CommonShopItem item, ShopPackData packData, Transform parentTr)
  {
    int tier;
    return SetItemString(item, packData, parentTr, out tier);
  }

  /// <summary>
  /// Builds the row text from the item kind: weapons add their localized type and tier; consumables
  /// add the amount above 1; costumes get their mini icon; other entries whose item code is "sc",
  /// "hc", "rp" or "xp" become a coloured symbol and the amount. The returned row height is the
  /// tier icon's height, even when the icon is hidden.
  /// </summary>
  float SetItemString(CommonShopItem item, ShopPackData packData, Transform parentTr, out int tier)
  {
    var itemName = item != null ? item.name : string.Empty;
    int itemTier = -1;
    Texture itemTex = null;

    if(item is WeaponShopItem)
    {
      WeaponData data = (item as WeaponShopItem).GetWeaponData();
      itemName += string.Format(" ({0})",data.type.ToLocalizedName(false));
      itemTier = data.tier;
    }
    else if(item is ConsumableShopItem && packData.amount > 1)
    {
      itemName += string.Format(" (x{0})", packData.amount);
    }
    else if(item is CostumeShopItem)
    {
      CostumeData data = (item as CostumeShopItem).GetCostumeData();
      itemTex = (item as CostumeShopItem).miniIcon;
    }
    else
    {
      string itemSymbol = packData.item == "sc" ? UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol :
        packData.item == "hc" ? UIUtil.ToNGUIString(UIUtil.HcColor) + UIUtil.HcSymbol :
        packData.item == "rp" ? UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol :
        packData.item == "xp" ? "XP" :
        string.Empty;

      if(!string.IsNullOrEmpty(itemSymbol))
      {
        itemName = string.Format("{0} {1}", itemSymbol, packData.amount);
      }
    }

    UISpriteCustom tierIcon = parentTr.FindChild("TierIcon").GetComponent<UISpriteCustom>();
    UILabel label = parentTr.FindChild("Label").GetComponent<UILabel>();
    UITexture itemTexture = parentTr.FindChild("ItemTexture").GetComponent<UITexture>();

    tierIcon.gameObject.SetActive(itemTier >= 0);
    UIUtil.SetupTierIcon(tierIcon, itemTier);

    // The icon texture is shown only for rows without a tier.
    itemTexture.gameObject.SetActive(itemTex != null && itemTier < 0);
    UIUtil.SetTexture(itemTexture, itemTex);

    label.text = itemName;

    // Queued here but played only when PlayAppearAnimation calls Play.
    _anims.Add(tierIcon.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, 0f, 0.4f));
    _anims.Add(label.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, 0.4f));

    tier = itemTier;
    return UIUtil.GetHeight(tierIcon);
  }

  public void StopAllAnimations()
  {
    _anims.StopAndClear();
  }

  void PlayAppearAnimation(float delay)
  {
    // Fades only the two background widgets, not their children, multiplying their original alpha.
    var bkgAlphaAnimation = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1, delay, 0.2f);
    bkgAlphaAnimation.animateChildren = false;
    bkgAlphaAnimation.multiplyOriginal = true;

    bkgAlphaAnimation.AddWidget(_packBackWidget);
    bkgAlphaAnimation.AddWidget(_exclusiveItemBackWidget);

    _anims.Add(bkgAlphaAnimation);
    // The backgrounds grow from almost zero width to full size over half a second.
    _anims.Add(_packBackWidget.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.0001f, 1), Vector2.one, delay, 0.5f));

    if(_exclusiveItemParent.activeInHierarchy)
    {
      _anims.Add(_exclusiveItemBackWidget.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.0001f, 1), Vector2.one, delay, 0.5f));
    }

    _anims.Play();
  }
}
