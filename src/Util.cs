using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The game's toolbox: hierarchy and transform helpers, resource loading, the "human" text formats
/// of the data tables, randomness, and a few maths helpers. Many are also extension methods.
/// </summary>
public static class Util
{
	/// <summary>
	/// Orders strings with their digit runs compared as numbers, so "m2" comes before "m10".
	/// </summary>
	public class NaturalComparer : IComparer<string>
	{
		public int Compare(string a, string b)
		{
			if (a == null || b == null) return string.CompareOrdinal(a, b);
			int i = 0, j = 0;
			while (i < a.Length && j < b.Length)
			{
				if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
				{
					int si = i, sj = j;
					while (i < a.Length && char.IsDigit(a[i])) i++;
					while (j < b.Length && char.IsDigit(b[j])) j++;
					string na = a.Substring(si, i - si).TrimStart('0'), nb = b.Substring(sj, j - sj).TrimStart('0');
					if (na.Length != nb.Length) return na.Length.CompareTo(nb.Length);
					int c = string.CompareOrdinal(na, nb);
					if (c != 0) return c;
				}
				else
				{
					if (a[i] != b[j]) return a[i].CompareTo(b[j]);
					i++;
					j++;
				}
			}
			return (a.Length - i).CompareTo(b.Length - j);
		}
	}

	// ---- Hierarchy ----

	public static GameObject Find(string path)
	{
		return GameObject.Find(path);
	}

	static Transform FindDeep(Transform root, string name)
	{
		foreach (Transform child in root)
		{
			if (child.name == name) return child;
			var found = FindDeep(child, name);
			if (found != null) return found;
		}
		return null;
	}

	public static Transform FindChildInHierarchy(Transform root, string name)
	{
		return FindDeep(root, name);
	}

	public static GameObject FindChildInHierarchy(GameObject root, string name)
	{
		var found = FindDeep(root.transform, name);
		return found != null ? found.gameObject : null;
	}

	public static GameObject FindChildInHierarchy(Component root, string name)
	{
		return FindChildInHierarchy(root.gameObject, name);
	}

	// A child by its path below the root ("A/B").
	public static GameObject FindChild(GameObject root, string path)
	{
		var found = root.transform.Find(path);
		return found != null ? found.gameObject : null;
	}

	public static GameObject FindChild(Component root, string path)
	{
		return FindChild(root.gameObject, path);
	}

	// Looks at the direct children only.
	public static GameObject QuickFindChild(GameObject root, string name)
	{
		foreach (Transform child in root.transform)
			if (child.name == name) return child.gameObject;
		return null;
	}

	public static GameObject QuickFindChild(Component root, string name)
	{
		return QuickFindChild(root.gameObject, name);
	}

	// Searches the whole hierarchy below the root; inactive parts only if asked.
	public static Transform FindTransform(Transform root, string name, bool includeInactive = false)
	{
		if (root == null) return null;
		foreach (Transform child in root)
		{
			if (!includeInactive && !child.gameObject.activeSelf) continue;
			if (child.name == name) return child;
			var found = FindTransform(child, name, includeInactive);
			if (found != null) return found;
		}
		return null;
	}

	public static GameObject FindCustomChild(GameObject root, Func<GameObject, bool> match)
	{
		foreach (Transform child in root.transform)
		{
			if (match(child.gameObject)) return child.gameObject;
			var found = FindCustomChild(child.gameObject, match);
			if (found != null) return found;
		}
		return null;
	}

	public static GameObject FindCustomChild(Component root, Func<GameObject, bool> match)
	{
		return FindCustomChild(root.gameObject, match);
	}

	public static GameObject FindChildWithComponent<T>(Component root) where T : Component
	{
		return FindCustomChild(root, g => g.GetComponent<T>() != null);
	}

	public static List<T> FindChildrenWithComponent<T>(GameObject root) where T : Component
	{
		return root.GetComponentsInChildren<T>(true).Where(c => c.gameObject != root).ToList();
	}

	public static T FindComponent<T>(Transform root, string name) where T : Component
	{
		var found = FindDeep(root, name);
		return found != null ? found.GetComponent<T>() : null;
	}

	// Fills the field from the child at the path, unless it is already set (see NUIElement.FindComponent).
	public static void GetComponent<T>(Component root, ref T field, string path) where T : Component
	{
		if (field == null) field = NUIElement.FindComponent<T>(root.transform, path);
	}

	// Starts at the object itself.
	public static T FindComponentUpwards<T>(GameObject obj) where T : class
	{
		for (var t = obj != null ? obj.transform : null; t != null; t = t.parent)
		{
			var c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	// Starts at the object's parent.
	public static T FindComponentInParents<T>(GameObject obj) where T : class
	{
		return obj != null && obj.transform.parent != null ? FindComponentUpwards<T>(obj.transform.parent.gameObject) : null;
	}

	public static T FindObjectOfType<T>() where T : Object
	{
		return Object.FindObjectOfType<T>();
	}

	public static T[] FindObjectsOfType<T>() where T : Object
	{
		return Object.FindObjectsOfType<T>();
	}

	public static GameObject GetParent(GameObject obj)
	{
		return obj.transform.parent != null ? obj.transform.parent.gameObject : null;
	}

	// "/A/B" finds or builds the path from the scene root.
	public static GameObject FindOrCreate(string path)
	{
		var found = GameObject.Find(path);
		if (found != null) return found;
		GameObject current = null;
		foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			current = current == null ? (GameObject.Find("/" + part) ?? new GameObject(part)) : FindOrCreate(current, part);
		return current;
	}

	public static GameObject FindOrCreate(GameObject parent, string name)
	{
		var found = parent.transform.Find(name);
		if (found != null) return found.gameObject;
		var obj = new GameObject(name);
		SetParentAndReset(obj.transform, parent.transform);
		return obj;
	}

	public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
	{
		var c = obj.GetComponent<T>();
		return c != null ? c : obj.AddComponent<T>();
	}

	public static bool IsSelectedInEditor(GameObject obj)
	{
		return false;
	}

	public static void DestroyChildsNow(Transform root)
	{
		foreach (Transform child in root)
			Object.DestroyImmediate(child.gameObject);
	}

	public static void SetLayer(GameObject obj, bool recursive, int layer)
	{
		obj.layer = layer;
		if (!recursive) return;
		foreach (Transform child in obj.transform)
			SetLayer(child.gameObject, true, layer);
	}

	public static string WithoutClonePostfix(string name)
	{
		return name.Replace("(Clone)", string.Empty).Trim();
	}

	public static void RemoveClonePostfix(this GameObject obj)
	{
		obj.name = WithoutClonePostfix(obj.name);
	}

	// ---- Transforms ----

	// Parenting keeps the world placement, as the engine's parent setter does.
	public static GameObject SetParent(this GameObject obj, GameObject parent)
	{
		obj.transform.parent = parent != null ? parent.transform : null;
		return obj;
	}

	public static void SetParent(Transform child, Transform parent)
	{
		child.parent = parent;
	}

	public static void Reset(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	public static void SetParentAndReset(this Transform child, Transform parent)
	{
		child.parent = parent;
		Reset(child);
	}

	public static void SetParentAndReset(GameObject child, GameObject parent)
	{
		SetParentAndReset(child.transform, parent != null ? parent.transform : null);
	}

	public static void SetLocal(Transform t, float x, float y, float z)
	{
		t.localPosition = new Vector3(x, y, z);
	}

	public static void SetLocalX(this Transform t, float x)
	{
		var p = t.localPosition;
		t.localPosition = new Vector3(x, p.y, p.z);
	}

	public static void SetLocalY(this Transform t, float y)
	{
		var p = t.localPosition;
		t.localPosition = new Vector3(p.x, y, p.z);
	}

	public static void SetLocalZ(this Transform t, float z)
	{
		var p = t.localPosition;
		t.localPosition = new Vector3(p.x, p.y, z);
	}

	public static Transform SetX(Transform t, float x)
	{
		var p = t.position;
		t.position = new Vector3(x, p.y, p.z);
		return t;
	}

	public static void SetAngle(this Transform t, float x, float y, float z)
	{
		t.localEulerAngles = new Vector3(x, y, z);
	}

	public static void SetScale(this Transform t, float x, float y, float z)
	{
		t.localScale = new Vector3(x, y, z);
	}

	public static void SetScaleX(Transform t, float x)
	{
		var s = t.localScale;
		t.localScale = new Vector3(x, s.y, s.z);
	}

	public static void SetScaleZ(Transform t, float z)
	{
		var s = t.localScale;
		t.localScale = new Vector3(s.x, s.y, z);
	}

	public static void CopyLocalFrom(this Transform t, Transform from)
	{
		t.localPosition = from.localPosition;
		t.localRotation = from.localRotation;
		t.localScale = from.localScale;
	}

	// Turns a billboard (a world-space label) to face the same way as the main camera.
	public static void RotateToCamera(this Transform t)
	{
		var camera = Camera.main;
		if (camera != null) t.rotation = camera.transform.rotation;
	}

	// ---- Loading ----

	// Config files are text assets; the engine names them without their last extension.
	public static byte[] LoadConfigFile(string path)
	{
		string dir = Path.GetDirectoryName(path), name = Path.GetFileNameWithoutExtension(path);
		var asset = Resources.Load(string.IsNullOrEmpty(dir) ? name : dir.Replace('\\', '/') + "/" + name, typeof(TextAsset)) as TextAsset;
		return asset != null ? asset.bytes : null;
	}

	// An asset that ships in a pack is kept under the bundle folder, and a loaded bundle of the
	// pack holds it by that folder and its path; the loaded bundles are asked first, then Resources.
	public static T LoadFromResourcesOrBundles<T>(string bundleFolder, string path) where T : Object
	{
		return LoadFromResourcesOrBundles(bundleFolder, path, typeof(T)) as T;
	}

	public static Object LoadFromResourcesOrBundles(string bundleFolder, string path)
	{
		return LoadFromResourcesOrBundles(bundleFolder, path, typeof(Object));
	}

	static Object LoadFromResourcesOrBundles(string bundleFolder, string path, Type type)
	{
		foreach (AssetBundle bundle in Zenmetor.AssetBundles.AssetBundles.loadedBundles)
		{
			Object asset = bundle.Load(bundleFolder + "/" + path, type);
			if (asset != null) return asset;
		}
		return Resources.Load(path, type);
	}

	public static GameObject CreateGameObjectFromResourcesOrBundles(string bundleFolder, string path)
	{
		var prefab = LoadFromResourcesOrBundles<GameObject>(bundleFolder, path);
		return prefab != null ? Object.Instantiate(prefab) : null;
	}

	public static T GetCachedOrLoad<T>(ref T cache, string path) where T : Object
	{
		if (cache == null) cache = Resources.Load(path, typeof(T)) as T;
		return cache;
	}

	public static GameObject CreateGameObject(string path)
	{
		var prefab = Resources.Load(path, typeof(GameObject)) as GameObject;
		return prefab != null ? Object.Instantiate(prefab) : null;
	}

	public static GameObject CreateGameObject(string name, string path)
	{
		var obj = CreateGameObject(path);
		if (obj != null) obj.name = name;
		return obj;
	}

	public static GameObject AttachInstantiated(GameObject parent, string prefab)
	{
		return AttachInstantiated(parent, prefab, parent.transform.position, parent.transform.rotation);
	}

	public static GameObject AttachInstantiated(GameObject parent, string prefab, Vector3 position, Quaternion rotation)
	{
		var obj = (GameObject)Object.Instantiate(Resources.Load(prefab, typeof(GameObject)), position, rotation);
		obj.transform.parent = parent.transform;
		return obj;
	}

	// ---- Text formats of the data tables ----

	public static string[] Split(string text, string separator)
	{
		return text.Split(new[] { separator }, StringSplitOptions.None);
	}

	public static string[] Split(string text, string[] separators)
	{
		return text.Split(separators, StringSplitOptions.None);
	}

	// Splits at commas outside parentheses.
	static List<string> SplitTopLevel(string text)
	{
		var parts = new List<string>();
		int depth = 0, start = 0;
		for (int i = 0; i <= text.Length; i++)
		{
			if (i == text.Length || (text[i] == ',' && depth == 0))
			{
				var part = text.Substring(start, i - start).Trim();
				if (part.Length > 0) parts.Add(part);
				start = i + 1;
			}
			else if (text[i] == '(') depth++;
			else if (text[i] == ')') depth--;
		}
		return parts;
	}

	// "a, b, c"
	public static List<string> HumanListToList(this string text)
	{
		return string.IsNullOrEmpty(text) ? new List<string>() : SplitTopLevel(text);
	}

	// "a:2, b, c:0.5": each name with its number, 1 when none is given; a repeated name adds up.
	public static Dictionary<string, float> HumanListToDict(this string text)
	{
		var result = new Dictionary<string, float>();
		foreach (var item in HumanListToList(text))
		{
			int colon = item.IndexOf(':');
			string key = colon < 0 ? item : item.Substring(0, colon).Trim();
			float value = colon < 0 ? 1f : float.Parse(item.Substring(colon + 1), CultureInfo.InvariantCulture);
			result[key] = result.TryGetValue(key, out var old) ? old + value : value;
		}
		return result;
	}

	// "jump(50), dodge(30;2), armored": each modifier with its parameters.
	public static Dictionary<string, List<string>> HumanModsToDictionary(string text)
	{
		var result = new Dictionary<string, List<string>>();
		foreach (var item in HumanListToList(text))
		{
			int open = item.IndexOf('(');
			string name = open < 0 ? item : item.Substring(0, open).Trim();
			var args = new List<string>();
			if (open >= 0)
			{
				int close = item.LastIndexOf(')');
				string inner = item.Substring(open + 1, (close > open ? close : item.Length) - open - 1);
				args.AddRange(inner.Split(';').Select(a => a.Trim()));
			}
			result[name] = args;
		}
		return result;
	}

	public static T ConvertGeneric<T>(this string text)
	{
		var type = typeof(T);
		string value = text.Trim();
		if (type.IsEnum) return (T)Enum.Parse(type, value, true);
		if (type == typeof(bool)) return (T)(object)(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase));
		return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}

	// "x, y, z", with or without parentheses; a value left out of the data is zero.
	public static Vector3 StringToVector(string text)
	{
		if (string.IsNullOrEmpty(text)) return Vector3.zero;
		var parts = text.Trim().Trim('(', ')').Split(',');
		var v = new float[3];
		for (int i = 0; i < 3 && i < parts.Length; i++)
			v[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
		return new Vector3(v[0], v[1], v[2]);
	}

	// "r, g, b[, a]" in 0..1; a colour left out of the data is white.
	public static Color RGBAFromString(string text)
	{
		if (string.IsNullOrEmpty(text)) return Color.white;
		var parts = text.Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
		return new Color(parts[0], parts[1], parts[2], parts.Length > 3 ? parts[3] : 1f);
	}

	public static Color ColorFromBytes(int r, int g, int b, int a)
	{
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	public static string ToStringShort(this string text)
	{
		return text.Length <= 16 ? text : text.Substring(0, 15) + "~";
	}

	public static string ToStringShort(Vector3 v)
	{
		return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", v.x, v.y, v.z);
	}

	public static string ToStringShort(this State state)
	{
		return state.duration != 0 ? string.Format(CultureInfo.InvariantCulture, "{0}({1:0.0}/{2:0.0})", state.name, state.time, state.duration) : state.name;
	}

	// ---- Collections ----

	public static bool InArray<T>(this T value, params T[] values)
	{
		return values.Contains(value);
	}

	public static HashSet<T> ToHashSet<T>(IEnumerable<T> source)
	{
		return new HashSet<T>(source);
	}

	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	public static List<T> CloneAsShuffledList<T>(IEnumerable<T> source)
	{
		var list = new List<T>(source);
		Shuffle(list);
		return list;
	}

	public static T FirstOfType<T>(this IEnumerable source)
	{
		return source.OfType<T>().FirstOrDefault();
	}

	// The first item that is of either type.
	public static object FirstOfType<T1, T2>(IEnumerable source)
	{
		return source.Cast<object>().FirstOrDefault(x => x is T1 || x is T2);
	}

	public static Vector3 VectorsAverage<T>(this IEnumerable<T> source, Func<T, Vector3> selector)
	{
		Vector3 sum = Vector3.zero;
		int count = 0;
		foreach (var item in source)
		{
			sum += selector(item);
			count++;
		}
		return count > 0 ? sum / count : Vector3.zero;
	}

	// ---- Randomness ----

	public static float Range(float min, float max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	public static float PlusMinus(float range)
	{
		return UnityEngine.Random.Range(-range, range);
	}

	// The value changed by up to the given share of itself, either way.
	public static float ApplyRandomness(float value, float randomness)
	{
		return value * UnityEngine.Random.Range(1f - randomness, 1f + randomness);
	}

	public static bool Chance(float percent)
	{
		return UnityEngine.Random.value * 100f < percent;
	}

	// At most one roll of the chance per period for the same owner and key.
	public static bool ChancePerTime(float percent, object owner, string key, float period)
	{
		return DoRarely(owner, key, period) && Chance(percent);
	}

	public static T RandomFrom<T>(this IEnumerable<T> source)
	{
		var list = source as IList<T> ?? source.ToList();
		return list.Count > 0 ? list[UnityEngine.Random.Range(0, list.Count)] : default(T);
	}

	// The same seed always picks the same item of the same list.
	public static T RandomFrom<T>(this IEnumerable<T> source, int seed)
	{
		var list = source as IList<T> ?? source.ToList();
		return list.Count > 0 ? list[(int)((uint)seed % (uint)list.Count)] : default(T);
	}

	// A weight of zero or less is never picked.
	public static T RandomByWeights<T>(IDictionary<T, float> weights)
	{
		float total = weights.Values.Where(w => w > 0f).Sum();
		if (total <= 0f) return default(T);
		float roll = UnityEngine.Random.value * total;
		T last = default(T);
		foreach (var pair in weights)
		{
			if (pair.Value <= 0f) continue;
			last = pair.Key;
			if (roll < pair.Value) return pair.Key;
			roll -= pair.Value;
		}
		return last;
	}

	// A point in the unit circle of the ground plane.
	public static Vector3 RandomInCircle()
	{
		var p = UnityEngine.Random.insideUnitCircle;
		return new Vector3(p.x, 0f, p.y);
	}

	// ---- Rarely ----

	static readonly object _noOwner = new object();
	static readonly ConditionalWeakTable<object, Dictionary<string, float>> _rarelyGame = new ConditionalWeakTable<object, Dictionary<string, float>>();
	static readonly ConditionalWeakTable<object, Dictionary<string, float>> _rarelyReal = new ConditionalWeakTable<object, Dictionary<string, float>>();

	static bool Rarely(ConditionalWeakTable<object, Dictionary<string, float>> table, object owner, string key, float seconds, float now)
	{
		var next = table.GetOrCreateValue(owner ?? _noOwner);
		if (next.TryGetValue(key, out var at) && now < at) return false;
		next[key] = now + seconds;
		return true;
	}

	// True on the first call and then once per period of game time, for each owner and key.
	public static bool DoRarely(this object owner, string key, float seconds = 1f)
	{
		return Rarely(_rarelyGame, owner, key, seconds, Time.time);
	}

	public static bool DoRarelyReal(object owner, string key, float seconds)
	{
		return Rarely(_rarelyReal, owner, key, seconds, TimeControl.realTime);
	}

	// ---- Maths ----

	public static Vector3 ZeroY(this Vector3 v)
	{
		return new Vector3(v.x, 0f, v.z);
	}

	// The angle in (-180, 180].
	public static float NormAngle(float angle)
	{
		angle = Mathf.Repeat(angle, 360f);
		return angle > 180f ? angle - 360f : angle;
	}

	// Degrees on the ground plane; positive turns from "from" to "to" clockwise seen from above.
	public static float SignedAngleXZ(Vector3 from, Vector3 to)
	{
		return Mathf.DeltaAngle(Mathf.Atan2(from.x, from.z) * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
	}

	// The point of the ground plane circle at the angle in degrees.
	public static Vector3 InCircle(float angle)
	{
		float a = angle * Mathf.Deg2Rad;
		return new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
	}

	public static Quaternion MoveTowards(Quaternion from, Quaternion to, float maxDegrees)
	{
		return Quaternion.RotateTowards(from, to, maxDegrees);
	}

	// t is where the nearest point lies on the segment, from 0 at a to 1 at b.
	/// <summary>
	/// The offset from the segment's nearest point to the point; inside tells whether that nearest
	/// point lies strictly between the ends.
	/// </summary>
	public static Vector3 DistanceToSegment(Vector3 point, Vector3 a, Vector3 b, out bool inside)
	{
		Vector3 ab = b - a;
		float lengthSq = Vector3.Dot(ab, ab);
		float t = lengthSq > 0f ? Vector3.Dot(point - a, ab) / lengthSq : 0f;
		inside = t > 0f && t < 1f;
		return point - (a + ab * Mathf.Clamp01(t));
	}

	public static DateTime UtcNow { get { return ServerTime.GetCurrentUTCTime(); } }

	// ---- World ----

	// Is anything of the level's geometry in the way of a sphere moving from one point to another?
	public static bool AnyObstaclesSphere(Vector3 from, Vector3 to, float radius)
	{
		return Physics.CheckCapsule(from, to, radius, Const.MaskObstacles);
	}

	// Moves the point onto the ground below or just above it.
	public static bool SamplePosition(ref Vector3 point)
	{
		RaycastHit hit;
		if (!Physics.Raycast(point + Vector3.up * 2f, -Vector3.up, out hit, 10f, Const.MaskObstacles)) return false;
		point = hit.point;
		return true;
	}

	public static void PlaceOnNavMesh(GameObject obj)
	{
		var p = obj.transform.position;
		if (SamplePosition(ref p)) obj.transform.position = p;
	}

	// Damage falls from maxDamage within innerRadius to minDamage at radius; so does the push.
	public static void ExplosionDealsDamage(float maxDamage, float minDamage, float randomness, Vector3 position, float radius, float innerRadius,
		Character source, Consumable consumable, float maxImpulse, Func<Character, bool> filter, Func<Destructible, bool> destructibleFilter = null)
	{
		foreach (var character in Scene.Chars.ToList())
		{
			if (!character || !character.IsAlive() || !filter(character)) continue;
			var info = ExplosionAt(character.Center(), maxDamage, minDamage, randomness, position, radius, innerRadius, source, consumable, maxImpulse);
			if (info != null) character.OnDamage(info);
		}
		foreach (var destructible in Scene.Destructibles.ToList())
		{
			if (!destructible || destructible.IsDestroyed() || (destructibleFilter != null && !destructibleFilter(destructible))) continue;
			var info = ExplosionAt(destructible.center, maxDamage, minDamage, randomness, position, radius, innerRadius, source, consumable, maxImpulse);
			if (info != null && destructible.CanBeDamaged(info)) destructible.OnDamage(info);
		}
	}

	static ExplosionInfo ExplosionAt(Vector3 target, float maxDamage, float minDamage, float randomness, Vector3 position, float radius, float innerRadius,
		Character source, Consumable consumable, float maxImpulse)
	{
		Vector3 offset = target - position;
		float distance = offset.magnitude;
		if (distance > radius) return null;
		float k = distance <= innerRadius || radius <= innerRadius ? 1f : 1f - (distance - innerRadius) / (radius - innerRadius);
		float damage = ApplyRandomness(Mathf.Lerp(minDamage, maxDamage, k), randomness);
		Vector3 push = (distance > 0f ? offset / distance : Vector3.up) * maxImpulse * k;
		return new ExplosionInfo(damage, DamageInfo.Type.Explosion, source, push, 0f, 0f, 100f, position, radius, consumable);
	}
}
