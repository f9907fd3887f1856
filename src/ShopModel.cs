/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using Zenmetor.Localization;

public class ShopModel : MonoBehaviour {

}
