/*
 * Collects independent static helpers for a Unity game: lazy sequence and list utilities with
 * random picks and shuffles, transform hierarchy walks, debug line drawing, integer and float
 * rounding and wrapping, vector and rect math, spline evaluation, a spherical warp of flat
 * positions, physics material combining, and a one-dimensional approach controller. Only a few
 * methods chain. SplineCardinal builds Hermite control data with SplineCardinalSet and passes it
 * to Spline. The vector CalcAcc overloads split motion into two axes and call the float CalcAcc.
 * The spherical helpers all build on SphericalRotation. Nothing but constants is shared, and
 * randomness comes from UnityEngine.Random.
 */
using System.Diagnostics;
using System.Reflection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.UI;

public static class AIUtils
{
	/// <summary>
	/// Threshold used by ClosestPoint(Ray, Ray) to treat rays as parallel.
	/// </summary>
	public const float fEpsilon = 0.00001f;
	public const float TwoPI = Mathf.PI*2.0f;
	public const float HalfPI = Mathf.PI*0.5f;

	/// <summary>
	/// 1609.344 m per mile / 3600 s per hour ≈ 0.44704.
	/// </summary>
	public const float MPHtoMPS = 0.447f;	// Miles Per Hour to Metres Per Second
	/// <summary>
	/// 2π / 60 ≈ 0.10472, since one revolution is 2π radians.
	/// </summary>
	public const float RPMtoRPS = 0.10472f;	// Revolutions Per Minute to Radians Per Second
		
	/// <summary>
	/// Converts to UTC first so local and UTC inputs for the same instant agree; integer division
	/// drops the fraction toward zero, e.g. 00:00:01.9 UTC on the epoch day gives 1.
	/// </summary>
	public static long ToUnixTime(this DateTime date)
	{
		var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return (date.ToUniversalTime() - epoch).Ticks / TimeSpan.TicksPerSecond;
	}
	
	/// <summary>
	/// Asking each method handle for its function pointer makes the runtime compile the method now,
	/// so the first real call does not pay that cost. DeclaredOnly skips inherited methods;
	/// GetMethods returns property accessors but no constructors.
	/// </summary>
	public static void PreCompileMethods(params Type[] types)
	{
		const BindingFlags bf = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
		foreach (var m in (from type in types from method in type.GetMethods( bf ) select method.MethodHandle))
		{
			m.GetFunctionPointer();
		}
	}

	/// <summary>
	/// Returns the very array passed in, not a copy.
	/// </summary>
	public static T[] PArray<T>(this T[] values)
    {
        return values;
    }

	/// <summary>
	/// Lazy: the value is yielded before the source is enumerated at all.
	/// </summary>
	public static IEnumerable<T> BeginWith<T>(this IEnumerable<T> e, T value)
	{
		yield return value;
		foreach (T share in e)
			yield return share;
	}

	/// <summary>
	/// On a variable typed as List&lt;T&gt;, the instance List&lt;T&gt;.Add is chosen over this
	/// extension and mutates the list instead of producing a sequence.
	/// </summary>
	public static IEnumerable<T> Add<T>(this IEnumerable<T> e, T value)
	{
		foreach (T share in e)
			yield return share;
		yield return value;
	}

	/// <summary>
	/// Enumerates the source twice and calls weightFunc twice per element, so both passes must see
	/// the same items and weights; negative weights count as 0. Example: weights 1, 0, 3 give a
	/// total of 4; a roll of 2.5 becomes 1.5 after the first item, skips the second and reaches
	/// -1.5 on the third, which is returned. An empty source gives default(T).
	/// </summary>
	public static T GetWeightedRandom<T>(this IEnumerable<T> e, Func<T, float> weightFunc)
	{
		var totalWeight = 0f;
		foreach (T x in e)
			totalWeight += Mathf.Max(0,weightFunc(x));

		var randomValue = UnityEngine.Random.Range(0f, totalWeight);
		foreach (T x in e)
		{
			float fWeight = Mathf.Max(0,weightFunc(x));
			// Zero-weight items are skipped so a roll of exactly 0 cannot pick them. When every
			// weight is 0 the total is 0, the skip is off, and the first item is returned.
			if (fWeight == 0 && totalWeight > 0) continue;
				
			randomValue -= fWeight;
			if (randomValue <= 0f) return x;
		}

		return default(T);
	}

	public static T[] GetEnumValues<T>()
	{
		// T must be an enum type; Enum.GetValues throws otherwise.
		return (T[])Enum.GetValues(typeof(T));
	}

	/// <summary>
	/// Parsing ignores case and also accepts numeric strings, even for numbers no member has. A
	/// null or unknown name, or a non-enum T, falls back to defaultValue.
	/// </summary>
	public static T ParseEnum<T>(string value, T defaultValue)
	{
		try
		{
			return (T)Enum.Parse(typeof(T), value, true);
		}
		catch
		{
			return defaultValue;
		}
	}

	static public T LoadRes<T> (string sFileName) where T: class
	{
		// The result is null when no resource has that name or it is not a T.
		T t = Resources.Load(sFileName) as T;

		return t;
	}

	static public ResourceRequest LoadResAsync (string sAssetName)
	{
		ResourceRequest rr = Resources.LoadAsync(sAssetName);

		return rr;
	}

	public static T FirstAncestorOfType<T>(this GameObject gameObject) where T : Component
	{
		// The object itself is checked first, so the nearest T up the hierarchy wins.
		var tLoop = gameObject.transform;
		while (tLoop != null)
		{
			var c = tLoop.GetComponent<T>();
			if (c != null) return c;
			tLoop = tLoop.parent;
		}
		return null;
	}

	/// <summary>
	/// Each level that has a T overwrites the result and levels without one keep it, so the T
	/// nearest the root is returned. Example: the object and its grandparent have one and the root
	/// has none, so the grandparent's is returned.
	/// </summary>
	public static T LastAncestorOfType<T>(this GameObject gameObject) where T : Component
	{
		T c = null;
		var tLoop = gameObject.transform;
		while (tLoop != null)
		{
			var cChild = tLoop.gameObject.GetComponent<T>();
			if (cChild == null) cChild = c;
			c = cChild;
			tLoop = tLoop.parent;
		}
		return c;
	}

	public static void SetLayerRecursive(GameObject o, int nLayer)
	{
		// Children are relabelled depth first, before the object itself.
		if (o == null || o.transform == null) return;

		var nChildCount = o.transform.childCount;
		for (var nChildIndex = 0; nChildIndex < nChildCount; nChildIndex++)
		{
			Transform tChild = o.transform.GetChild(nChildIndex);
			if(tChild != null)
			{
				SetLayerRecursive(tChild.gameObject, nLayer);
			}
		}

		o.layer = nLayer;
	}

	/// <summary>
	/// Preorder depth-first search in child order. pRoot itself is returned on a name match, and it
	/// must not be null.
	/// </summary>
	public static Transform FindChildRecursive(Transform pRoot, string sName)
	{
		if (pRoot.name == sName) return pRoot;

		for (var nChildIndex = 0; nChildIndex < pRoot.childCount; nChildIndex++)
		{
			Transform tChild = pRoot.GetChild(nChildIndex);
			Transform tFound = FindChildRecursive(tChild, sName);
			if (tFound != null) return tFound;
		}

		return null;
	}

	public static void ResetLocal(this Transform trans)
	{
		trans.localPosition = Vector3.zero;
		trans.localRotation = Quaternion.identity;
		trans.localScale = new Vector3(1f, 1f, 1f);
	}

	/// <summary>
	/// Assigning parent keeps the world pose by rewriting local values, so the saved local pose is
	/// reapplied to keep the same offset under the new parent. A null new parent returns early, so
	/// this cannot unparent.
	/// </summary>
	public static void SetNewParentPreserveLocal(Transform pChild, Transform pNewParent)
	{
		if (pNewParent == null || pChild.parent == pNewParent) return;

		var vPos = pChild.localPosition;
		var qRot = pChild.localRotation;
		var vScale = pChild.localScale;
		pChild.parent = pNewParent;
		pChild.localPosition = vPos;
		pChild.localRotation = qRot;
		pChild.localScale = vScale;
	}

	//  Cached parameter ids for Animator.CrossFade
	//  Usage (assuming _dictParams is created in Init()): 
	//	_oAnimator.CrossFade (_dictParams[ (int)ParamState.State_Name], 0.1f);
	public static List<int> ConstructAnimatorParamsLookupFromEnum<T>() 
	{
		// The int foreach requires an int-backed enum. Negative members are skipped and hashes are
		// appended in order, so a list index equals the member's value only for values 0, 1, 2 and
		// so on without gaps. Example: {A=0, B=1, C=5} puts C's hash at index 2.
		var enums = Enum.GetValues(typeof(T));
		var arr = new List<int>(enums.Length);
		foreach (int i in enums)
		{
			if (i < 0) continue;
			
			string unityParamName = Enum.GetName(typeof (T), i);
			arr.Add(Animator.StringToHash(unityParamName));
		}

		return arr;
	}

	public static void Axis (Vector3 vPos, Quaternion qRot, float fSize, float fDuration = 0)
	{
		// Draws the rotated local X, Y and Z axes as red, green and blue. A duration of 0 shows
		// them for one frame.
		Debug.DrawLine(vPos, vPos + qRot * Vector3.right * fSize, Color.red, fDuration);
		Debug.DrawLine(vPos, vPos + qRot * Vector3.up * fSize, Color.green, fDuration);
		Debug.DrawLine(vPos, vPos + qRot * Vector3.forward * fSize, Color.blue, fDuration);
	}

	public static void Star(Vector3 vPos, float fSize, Color c, float fDuration = 0)
	{
		// Draws three world-aligned lines through vPos, each 2 × fSize long.
		Debug.DrawLine(vPos - Vector3.right * fSize, vPos + Vector3.right * fSize, c, fDuration);
		Debug.DrawLine(vPos - Vector3.up * fSize, vPos + Vector3.up * fSize, c, fDuration);
		Debug.DrawLine(vPos - Vector3.forward * fSize, vPos + Vector3.forward * fSize, c, fDuration);
	}

	public static void Circle (Vector3 vPos, Vector3 vNormal, float fRadius, Color c, float fDuration = 0)
    {
        const int nSegments = 10;
        var qSegment = Quaternion.AngleAxis(360.0f / nSegments, vNormal);
        // Seeds a radius vector perpendicular to the normal by crossing with up, or with right
        // when the normal is within 60° of up or down, so the cross product stays well away from
        // zero.
        var v = ((Mathf.Abs(Vector3.Dot(vNormal, Vector3.up)) < 0.5f) ? Vector3.Cross(Vector3.up, vNormal) : Vector3.Cross(Vector3.right, vNormal)).normalized * fRadius;
        var v1 = vPos + v;
        // Ten 36° steps bring v back to its start, which closes the polygon.
        for (int i = 0; i < nSegments; ++i)
        {
            v = qSegment * v;
            var v2 = vPos + v;
            Debug.DrawLine(v1, v2, c, fDuration);
            v1 = v2;
        }
    }

	public static void Text3d(Vector3 vPos, string sText, float fDuration)
	{
		// Needs a resource named "DebugText" with a TextMesh component; the instance and fDuration
		// are handed to ZDestroy.Destroy.
		var go = UnityEngine.Object.Instantiate(Resources.Load("DebugText"), vPos, Quaternion.identity) as GameObject;
		go.GetComponent<TextMesh>().text = sText;
		ZDestroy.Destroy(go, fDuration, true);
	}
	
	public static bool InRange<T>(this T value, T from, T to) where T : IComparable
	{
		// Inclusive at both ends; when from is greater than to, nothing is in range.
		return value.CompareTo(from) >= 0 && value.CompareTo(to) <= 0;
	}	

	public static bool InRange(this Vector2 value, Vector2 from, Vector2 to)
	{
		return InRange(value.x, from.x, to.x) && InRange(value.y, from.y, to.y);
	}
	
	/// <summary>
	/// nPrecision grows to the first power of ten above |nValue|, then drops a factor of ten per
	/// kept digit. Example: 12345 with 2 digits gives 100000, then 1000, and Round gives 12000.
	/// When nothing is left to round (123 with 3 digits), the value is returned unchanged.
	/// </summary>
	public static int RoundSigDig (this int nValue, int nSignificantDigits)
	{
		var nAbs = Mathf.Abs(nValue);
		var nPrecision = 10;
		while (nAbs >= nPrecision) nPrecision *= 10;
		for (int i = 0; i < nSignificantDigits; i++) nPrecision /= 10;

		if (nPrecision <= 1) return nValue;

		return Round(nValue, nPrecision);
	}

	public static int Round(this int nValue, int nPrecision)
	{
		// Rounds the magnitude half up, adding nPrecision/2, then restores the sign, so halves go
		// away from zero: -25 with precision 10 gives -30. nPrecision must be non-zero.
		return (nValue < 0 ? -1 : 1) * ((Mathf.Abs(nValue) + (nPrecision >> 1)) / nPrecision * nPrecision);
	}
	
	public static float Ratio(this float fValue, float fFrom, float fTo)
	{
		// Unclamped inverse lerp: 15 between 10 and 20 gives 0.5, and 25 gives 1.5.
		return (fValue-fFrom)/(fTo-fFrom);
	}
	
	public static float AbsMin(float f1, float f2)
	{
		// Returns the signed input, not its absolute value: AbsMin(-3, 2) is 2. On equal
		// magnitudes f2 wins, and AbsMax does the same.
		return Mathf.Abs(f1) < Mathf.Abs(f2) ? f1 : f2;
	}

	public static float AbsMax(float f1, float f2)
	{
		return Mathf.Abs(f1) > Mathf.Abs(f2) ? f1 : f2;
	}

	public static float Square(float f)
	{
		return f * f;
	}

	public static float Wrap(this float value, float fMin, float fMax)
	{
		var fDelta = fMax - fMin;
		// Maps into [fMin, fMax) by whole periods: Wrap(370, 0, 360) is 10 and Wrap(-30, 0, 360)
		// is 330.
		return value - Mathf.Floor((value - fMin) / fDelta) * fDelta;
	}
	
	public static float FSel(this float fValue, float fPos, float fNeg)
	{
		// Zero and NaN both select fPos, because neither compares below 0.
		return fValue<0 ? fNeg : fPos;
	}

	public static float NextBigger(this float x)
	{
		// Adding 1 to the bit pattern gives the next representable float above a positive value,
		// the next more negative float for a negative one, and the smallest denormal for +0.
		var a = new FloatIntUnion {f = x};
		a.i++;
		return a.f;
	}
	
	/// <summary>
	/// Both fields share offset 0, so writing f and reading i reinterprets the bits without numeric
	/// conversion.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	private struct FloatIntUnion
	{
		[FieldOffset(0)] public int i;
		[FieldOffset(0)] public float f;
	}

	/// <summary>
	/// The Vector2 arrives by value, so editing v leaves the caller's vector alone. A zero
	/// component yields infinity.
	/// </summary>
	public static Vector2 Inverse(this Vector2 v)
	{
		v.x = 1.0f / v.x;
		v.y = 1.0f / v.y;
		return v;
	}

	public static Vector2 Abs(this Vector2 v)
	{
		v.x = Mathf.Abs(v.x);
		v.y = Mathf.Abs(v.y);
		return v;
	}

	public static Vector2 DividedBy(this Vector2 v, Vector2 divisor)
	{
		v.x /= divisor.x;
		v.y /= divisor.y;
		return v;
	}

	/// <summary>
	/// Standard 2D rotation, counterclockwise for positive radians when y points up: (1,0) by π/2
	/// gives about (0,1).
	/// </summary>
	public static Vector2 Rotate(this Vector2 v, float rad)
	{
		float fSin = Mathf.Sin(rad);
		float fCos = Mathf.Cos(rad);
		var tx = v.x;
		var ty = v.y;
		v.x = (fCos * tx) - (fSin * ty);
		v.y = (fCos * ty) + (fSin * tx);
		return v;
	}

	public static Vector3 Inverse(this Vector3 v)
	{
		v.x = 1.0f / v.x;
		v.y = 1.0f / v.y;
		v.z = 1.0f / v.z;
		return v;
	}
	
	public static Vector3 Min(this Vector3 v, float fMax)
    {
        // The factor is 1 while |v| ≤ fMax; otherwise v is scaled down to length fMax. Example:
        // |v| = 10 and fMax = 4 give v × 0.4.
        return v * fMax / Mathf.Max(fMax, v.magnitude);
    }

	public static Vector3 Max(this Vector3 v, float fMin)
    {
        // Raises the length to at least fMin: |v| = 2 and fMin = 5 scale v by 2.5.
        return v * Mathf.Max(fMin / v.magnitude, 1.0f);
    }

	public static Vector3 Clamp(this Vector3 v, float fMin, float fMax)
    {
        var fm = v.magnitude;
        // Multiplies the Max and Min factors, which assumes fMin ≤ fMax.
        return v * (Mathf.Max(fMin / fm, 1.0f) * fMax / Mathf.Max(fMax, fm));
    }

	public static Vector3 LerpExtended(this Vector3 v, Vector3 vEnd, float fT)
    {
		// Unclamped, so fT = 2 lands as far past vEnd as vEnd is from v.
		return v + (fT * (vEnd - v));
    }

	public static Vector2 TopLeft(this Rect rect)
	{
		// Treats larger y as the top.
		return new Vector2(rect.xMin, rect.yMax);
	}

	public static Vector2 TopRight(this Rect rect)
	{
		return new Vector2(rect.xMax, rect.yMax);
	}

	public static Vector2 BottomLeft(this Rect rect)
	{
		return new Vector2(rect.xMin, rect.yMin);
	}

	public static Vector2 BottomRight(this Rect rect)
	{
		return new Vector2(rect.xMax, rect.yMin);
	}

	public static Vector2 Max(this Rect rect)
	{
		return new Vector2(rect.xMax, rect.yMax);
	}

	public static Vector2 Min(this Rect rect)
	{
		return new Vector2(rect.xMin, rect.yMin);
	}

    /// <summary>
    /// Returns t in units of vDirection's length to the first edge hit. An axis with zero direction
    /// never hits, so its t stays infinite. Example: rect 0..10, point (5,5), direction (1,2): x
    /// gives 5 and y gives 2.5, so t is 2.5 at (7.5, 10).
    /// </summary>
    public static float IntersectionFromInside(this Rect r, Vector2 vInsidePoint, Vector2 vDirection)
    {
        float fXIntersect = float.PositiveInfinity;
        if (vDirection.x > 0.0f)
        {
            fXIntersect = (r.xMax - vInsidePoint.x) / vDirection.x;
        }
        else if (vDirection.x < 0.0f)
        {
            fXIntersect = (r.xMin - vInsidePoint.x) / vDirection.x;
        }
        float fYIntersect = float.PositiveInfinity;
        if (vDirection.y > 0.0f)
        {
            fYIntersect = (r.yMax - vInsidePoint.y) / vDirection.y;
        }
        else if (vDirection.y < 0.0f)
        {
            fYIntersect = (r.yMin - vInsidePoint.y) / vDirection.y;
        }
        return Mathf.Min(fXIntersect, fYIntersect);
    }

    // if value is greater than zero then decrement
	public static void DecZero(ref int n)
    {
        if (n > 0)
        {
            n--;
        }
    }
		
	// if value is greater than zero then decrement, and return if the new value is not negative
	public static bool DecZeroPos(ref int n)
    {
        // Since n was positive before the decrement, the result is true exactly when a decrement
        // happened.
        return (n > 0) && ((--n) >= 0);
    }

	// if value is greater than zero then decrement, and return if the new value is zero
	public static bool DecZeroZero(ref int n)
    {
        // True only on the call that takes 1 to 0, which suits a one-shot countdown.
        return (n > 0) && ((--n) == 0);
    }

	/// <summary>
	/// The closed form uses unit directions, so denom is 1 - cos² of the angle between the rays. t1
	/// and t2 are distances along each infinite line to its closest point and may be negative.
	/// Near-parallel rays return false with both set to 0.
	/// </summary>
	public static bool ClosestPoint(Ray r1, Ray r2, out float t1, out float t2)
	{
		var p13 = r1.origin - r2.origin;
		var d1343 = Vector3.Dot(r1.direction,r2.direction);
		var d1213 = Vector3.Dot(r1.direction,p13);
		var d4321 = Vector3.Dot(r2.direction,p13);
		var denom = 1-(d1343*d1343);
 
		if (denom<fEpsilon) 
		{
			t1 = t2 = 0;
			return false;
		}
 
		t1 = ((d1343*d4321) - d1213) / denom;
		t2 = (d4321 - (d1343*d1213)) / denom;
 
		return true;
	}
	
	public static float ClosestPoint(Ray r, Vector3 v)
	{
		// Signed distance along the ray to v's projection; r.GetPoint of the result is the closest
		// point.
		return Vector3.Dot(v - r.origin,r.direction);
	}


	/// <summary>
	/// Uses only the first three points. It offsets the midpoint of the edge V3[2]–V3[0] along an
	/// in-plane perpendicular to that edge. Collinear points make p zero, so the clamped
	/// denominator stays finite and the midpoint is returned.
	/// </summary>
	public static Vector3 Circumcenter(Vector3[] V3)
	{
		// Plane defining vectors
		var v0 = V3[1]-V3[0];
		var v1 = V3[2]-V3[1];
		var v2 = V3[0]-V3[2];

		var p = Vector3.Cross(v0,v1);
		var u = Vector3.Cross(v2,p);
		u *= Vector3.Dot(v0,v1) / Mathf.Max(0.0001f,2*p.sqrMagnitude);
		u += (V3[0]+V3[2]) * 0.5f;

		return u;

	}

	/// <summary>
	/// Cubic Hermite with vPT ordered as start point, start tangent, end point, end tangent: fS = 0
	/// gives vPT[0] and fS = 1 gives vPT[2].
	/// </summary>
	public static Vector3 Spline(float fS, Vector3[] vPT)
	{
		var fs2 = fS * fS;
		var fs3 = fs2 * fS;

		var c1 = 2.0f * fs3 - 3.0f * fs2 + 1.0f;
		var c2 = -2.0f * fs3 + 3.0f * fs2;
		var c3 = fs3 - 2.0f * fs2 + fS;
		var c4 = fs3 - fs2;

		return c1*vPT[0] + c2*vPT[2] + c3*vPT[1] + c4*vPT[3];
	}

	public static Vector3 SplineCardinal(float fS, Vector3[] vPoints, float fTension)
	{
		var v = SplineCardinalSet(vPoints, fTension);
		return Spline(fS, v);
	}

	/// <summary>
	/// The curve runs from vPoints[1] to vPoints[2], with each tangent being the neighbours' chord
	/// times (1 - tension); tension 0.5 gives Catmull-Rom tangents.
	/// </summary>
	public static Vector3[] SplineCardinalSet(Vector3[] vPoints, float fTension)
	{
		var fInvTension = 1.0f - fTension;
		var v1 = fInvTension * (vPoints[2] - vPoints[0]);
		var v2 = fInvTension * (vPoints[3] - vPoints[1]);		
		return new[] { vPoints[1], v1, vPoints[2], v2 };
	}
	
	/// <summary>
	/// Pads each end by mirroring the neighbour, so SplineCR can pass through every original point;
	/// it needs at least two points. Example: 0, 1, 3 becomes -1, 0, 1, 3, 5.
	/// </summary>
	public static Vector3[] SplineEnds(Vector3[] vPoints)
	{
		var v1 = new Vector3[vPoints.Length + 2];
		Array.Copy(vPoints, 0, v1,1,vPoints.Length);
		v1[0] = 2.0f * v1[1] - v1[2];
		v1[v1.Length - 1] = 2.0f * v1[v1.Length - 2] - v1[v1.Length - 3];

		return v1;
	}

	public static Vector3 SplineCR(float fs, Vector3[] vPT)
	{
		// fs in [0,1] spans all n = Length - 3 segments; k picks the segment and u the position
		// inside it. Example: 6 points give n = 3, and fs = 0.5 gives k = 1, u = 0.5, between
		// vPT[2] and vPT[3]. At fs = 1, k is clamped to n - 1 so u = 1 ends on vPT[n+1].
		var n = vPT.Length - 3;
		var k = Mathf.Clamp(Mathf.FloorToInt(fs * n), 0, n-1);
		var u = fs * n - k;
	
		var p0 = vPT[k + 0];
		var p1 = vPT[k + 1];
		var p2 = vPT[k + 2];
		var p3 = vPT[k + 3];

		return 0.5f *
				( 
				(-p0+3*p1-3*p2+p3)*(u*u*u)
				+ (2*p0-5*p1+4*p2-p3)*(u*u)
				+(-p0+p2)*u 
				+ 2*p1
				);
	}

	// Returns a rotation that represents rotating the origin to the spherically warped point
	public static Quaternion SphericalRotation(Vector3 v, float fRadius)
    {
		// 360 / (2πR) turns arc length into degrees: with R = 10, moving x by about 15.71 tilts
		// 90° about z. z maps to a negative x rotation, and y is ignored.
		float fScale = 360.0f / (TwoPI * fRadius);
        return Quaternion.Euler(-v.z * fScale, 0.0f, v.x * fScale);
    }

    public static Vector3 SphericalTranslation(Vector3 v, float fRadius)
    {
		// Rotates a point R + y above a sphere centre that sits R below the origin, then shifts
		// down by R, so the flat origin stays put and height is kept: (0, h, 0) maps to itself.
		var v2 = SphericalRotation(v, fRadius) * new Vector3(0,v.y+fRadius,0);
		v2 -= Vector3.up * fRadius;
		return v2;
	}
	
	public static void SphericalTransform(ref Vector3 v, ref Quaternion q, float fRadius)
    {
		var rot = SphericalRotation(v, fRadius);
		// The warp is multiplied on the right of q, in q's local frame, before the position is
		// replaced.
		q = q * rot;
		v = rot * new Vector3(0,v.y+fRadius,0);
		v = v - Vector3.up * fRadius;
	}
	
	public static void SphericalTransform(Transform t, float fRadius)
	{
		// Reads and writes world-space values; calling this again warps the already-warped pose.
		var v = t.position;
		var q = t.rotation;
		SphericalTransform (ref v, ref q, fRadius);
		t.position = v;
		t.rotation = q;
	}	
	
	public static List<float> SolveQuadratic(float a, float b, float c)
	{
		const float epsilon = 0.0001f;
		var t = new List<float>(2);
		// Returns two roots, one root when the discriminant is within epsilon of zero, or none.
		// For a > 0 the larger root comes first: a=1, b=-3, c=2 give 2 then 1.
		var dis = b*b - 4*a*c;
		if(dis > epsilon)
		{
			var sq = Mathf.Sqrt(dis);
			a *=2;
			t.Add((-b + sq) / a);
			t.Add((-b - sq) / a);
		}
		else
		if(dis >= 0)
		{
			t.Add(-0.5f * b / a);
		}
		return t;
	}

    /// <summary>
    /// Running fold that yields the seed first, so there is one more result than source items:
    /// [1,2,3] from 0 with + gives 0, 1, 3, 6. The using block disposes the source enumerator even
    /// if iteration stops early.
    /// </summary>
    public static IEnumerable<TResult> Scan<T, TResult>(this IEnumerable<T> source, TResult first, Func<TResult, T, TResult> combine)
	{
		using (var data = source.GetEnumerator())
		{
			yield return first;
			while (data.MoveNext())
			{
				first = combine(first, data.Current);
				yield return first;
			}
		}
	}


	public static T RandomElement<T>(this IList<T> list)
    {
        if ((list != null) && (list.Count > 0))
        {
            // The int Range excludes its maximum, so every index 0..Count-1 can be picked; null or
            // empty gives default(T).
            return list[UnityEngine.Random.Range(0,list.Count)];
        }
        return default(T);
    }

	/// <summary>
	/// Lazy Fisher–Yates: the null check and the copy run only when enumeration starts. Each step
	/// yields a random item from the unpicked tail [i, Count) and moves buffer[i] into the picked
	/// slot so it stays available.
	/// </summary>
	public static IEnumerable<T> EShuffle<T>(this IEnumerable<T> source)
    {
        if (source == null) throw new ArgumentNullException("source");
       
        var buffer = source.ToList();
        for (int i = 0; i < buffer.Count; i++)
        {
            int j = UnityEngine.Random.Range(i, buffer.Count);
            yield return buffer[j];
           
            buffer[j] = buffer[i];
        }
    }

    public static IList<T> Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            // k is drawn before n shrinks, so the last slot can swap with itself, which keeps the
            // in-place shuffle unbiased. The same list is returned.
            int k = UnityEngine.Random.Range(0, n);
            n--;
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
        return list;
    }

    public static T Clamp<T>(this IList<T> list, int nIndex)
    {
        if ((list != null) && (list.Count > 0))
        {
            // Out-of-range indices pin to an end: -3 gives the first item and 99 the last.
            return list[Mathf.Clamp(nIndex,0,list.Count-1)];
        }
        return default(T);
    }

    public static bool IndexValid<T>(this IList<T> list, int nIndex)
    {
        // An empty list gives the range 0..-1, so no index is valid; list must not be null.
        return nIndex.InRange(0,list.Count-1);
    }

	public static T TryGet<T>(this IList<T> list, int nIndex, T defaultValue = default(T))
	{
		if (list != null && list.IndexValid(nIndex))
		{
			return list[nIndex];
		}

		return defaultValue;
	}

    public static T Wrap<T>(this IList<T> list, int nIndex)
    {
        if ((list != null) && (list.Count > 0))
        {
            // C# % keeps the dividend's sign, so negatives are shifted up: -1 with Count 5 gives
            // 4.
            var n = nIndex % list.Count;
            return list[n < 0 ? n + list.Count : n];
        }
        return default(T);
    }

    public static T First<T>(this IList<T> list, int nBack = 0)
    {
        var i = 0;
        // The first item, or default(T) for an empty list; list must not be null.
        return i.InRange(0, list.Count - 1) ? list[i] : default(T);
    }

    public static T Last<T>(this IList<T> list, int nBack = 0)
    {
        // nBack counts from the end: 0 is the last item and 1 the one before; out-of-range values
        // give default(T). Example: Count 5 and nBack 1 give index 3.
        var i = list.Count - (nBack + 1);
        return i.InRange(0,list.Count-1) ? list[i] : default(T);
    }

    public static T PopFirst<T>(this IList<T> list)
    {
        // For a List<T>, an empty list throws here; removing index 0 shifts every later element.
        var v = list[0];
        list.RemoveAt(0);
        return v;
    }

    public static T PopLast<T>(this IList<T> list)
    {
        var n = list.Count - 1;
        var v = list[n];
        list.RemoveAt(n);
        return v;
    }

	public static T2 GetOrDefault<T1, T2>(this IDictionary<T1, T2> dict, T1 key)
	{
		T2 v;
		// TryGetValue sets v to default(T2) when the key is missing.
		dict.TryGetValue(key, out v);
		return v;
	}

    public static float CalcDynamicFriction(PhysicMaterial m1, PhysicMaterial m2)
    {
        // The UnityEngine.Object bool check also treats destroyed materials as missing, and a new
        // PhysicMaterial supplies the default values.
        if (!m1)
        {
            m1 = new PhysicMaterial();
        }
        if (!m2)
        {
            m2 = new PhysicMaterial();
        }
		return CalcPhysicsCombine(m1.dynamicFriction, m2.dynamicFriction, m1.frictionCombine, m2.frictionCombine);
	}
	
	
	public static float CalcBounciness(PhysicMaterial m1, PhysicMaterial m2)
    {
        if (!m1)
        {
            m1 = new PhysicMaterial();
        }
        if (!m2)
        {
            m2 = new PhysicMaterial();
        }
		return CalcPhysicsCombine(m1.bounciness, m2.bounciness, m1.bounceCombine, m2.bounceCombine);
	}
	
	public static float CalcPhysicsCombine(float f1, float f2, PhysicMaterialCombine c1, PhysicMaterialCombine c2)
    {
		// The combine mode with the larger enum integer wins for both materials. Example: 0.6 with
		// Average and 0.2 with Maximum combine to 0.6.
		switch (Mathf.Max((int)c1, (int)c2))
		{
			case (int)PhysicMaterialCombine.Average: 
				return (f1 + f2) * 0.5f; // average
			case (int)PhysicMaterialCombine.Multiply: 
				return f1 * f2; // multiply
			case (int)PhysicMaterialCombine.Minimum: 
				return Mathf.Min(f1, f2); // min
			case (int)PhysicMaterialCombine.Maximum: 
				return Mathf.Max(f1, f2); // max
		}
		
		return 0f;
    }
	
	public static Vector3 CalcAcc (Vector3 vRelTarget, Vector3 vSpeed, float fMaxAcc, float fMaxSpeed, float fStepTime)
	{
		// Splits motion into the axis toward the target, driven toward it, and the perpendicular
		// share of the speed, driven to zero. Vector3.normalized of a zero vector is zero, so no
		// sideways speed or zero distance drops that axis.
		var vRight = vRelTarget.normalized;
		var fSpeedRight = Vector3.Dot(vSpeed, vRight);
		var fAccRight = CalcAcc(Vector3.Dot(vRelTarget, vRight), fSpeedRight, fMaxAcc, fMaxSpeed, fStepTime);
		var vUp = (vSpeed - (vRight * fSpeedRight)).normalized;
		var fSpeedUp = Vector3.Dot(vSpeed, vUp);
		var fAccUp = CalcAcc(0, fSpeedUp, fMaxAcc, fMaxSpeed, fStepTime);
		return (vUp * fAccUp) + (vRight * fAccRight);
	}
	
	public static Vector3 CalcAcc (Vector3 vRelTarget, Vector3 vSpeed, Vector3 vMaxAcc, Vector3 vMaxSpeed, float fStepTime )
	{
		// Same split, but the limits are projected onto each axis, so they act per direction.
		var vRight = vRelTarget.normalized;
		var fSpeedRight = Vector3.Dot(vSpeed, vRight);
		var fAccRight = CalcAcc(Vector3.Dot(vRelTarget, vRight), fSpeedRight, Vector3.Dot(vMaxAcc, vRight), Vector3.Dot(vMaxSpeed, vRight), fStepTime);
		var vUp = (vSpeed - (vRight * fSpeedRight)).normalized;
		var fSpeedUp = Vector3.Dot(vSpeed, vUp);
		var fAccUp = CalcAcc(0, fSpeedUp, Vector3.Dot(vMaxAcc, vUp), Vector3.Dot(vMaxSpeed, vUp), fStepTime);
		return (vUp * fAccUp) + (vRight * fAccRight);
	}
	
	public static float CalcAcc (float fDist, float fSpeed, float fMaxAcc, float fMaxSpeed, float fStepTime)
	{
		// Limits below 0.001, negatives included, return 0 before the Abs calls.
		if(fMaxAcc < 0.001f)
		{
			return 0;
		}
		fMaxAcc = Mathf.Abs(fMaxAcc);
		fMaxSpeed = Mathf.Abs(fMaxSpeed);
		// A distance of 0 counts as positive. fRelSpeed is the change needed to reach full speed
		// toward the target, and spreading it over at least fTimeToStop keeps |fAcc| ≤ fMaxAcc.
		// Example: distance 10, speed 0, acc 2, max speed 5, step 0.1 give fAcc 5/2.5 = 2.
		var fDir = fDist<0 ? -1.0f : 1.0f;
		var fRelSpeed = fDir * fMaxSpeed - fSpeed;
		var fTimeToStop = Mathf.Abs(fRelSpeed) / fMaxAcc;
		float fAcc = fRelSpeed / Mathf.Max(fStepTime, fTimeToStop);
		var fSpeedNext = (fSpeed + fAcc * fStepTime) * fDir;

		// Predicted speed is zero or away from the target, so the body keeps accelerating toward
		// it.
		if(fSpeedNext <= 0)
		{
			return fAcc;
		}
		else
		{
			var fDist1 = fSpeedNext * fStepTime;
			var fDist2 = fSpeedNext * fSpeedNext;
			// Distance covered in the next step plus braking distance v²/(2a). In the example,
			// 0.02 + 0.01 = 0.03 is under 10, so 2 is returned.
			var fStopDist = fDist1 + (0.5f * fDist2 / fMaxAcc);

			var fTargetDist = fDist * fDir;

			if(fStopDist < fTargetDist) 
			{
				return fAcc;
			}
			
			// implied fStopDist >= fTargetDist
			var fSpeedCurrent = fSpeed * fDir;
			
			// Currently moving away but predicted to turn around: the current speed is damped
			// within the acceleration limit.
			if(fSpeedCurrent < 0)
			{
				var fStopFastAcc = Mathf.Clamp((-1.8f/ fStepTime) * fSpeed, -fMaxAcc, fMaxAcc);
				return fStopFastAcc;

			}
			else
			// fSpeedCurrent >= 0
			if((fSpeedCurrent / fMaxAcc) <= fStepTime)
			{
				// Speed can be shed within one step, so this acceleration makes the next step's
				// speed equal the remaining distance per step.
				var fAccCalc = fDir*(fTargetDist/fStepTime-fSpeedCurrent)/fStepTime;
				return fAccCalc;
			}
			else
			{
				// Otherwise full braking against the direction of the target.
				var fBrakeAcc = fMaxAcc * -fDir;
				return fBrakeAcc;
			}
		}
	}
	
	
	/// <summary>
	/// Estimates when a body that accelerates toward fMaxSpeed, cruises, then brakes to stop at
	/// fDist, reaches fPoint. Signs are flipped so fDist is positive. It returns -1 for a near-zero
	/// acceleration or speed limit, or when the point is past the stop.
	/// </summary>
	public static float CalcTime(float fDist, float fSpeed, float fAcc, float fMaxSpeed, float fPoint)
    {
		if(fAcc < 0.000001f || fMaxSpeed < 0.000001f)
		{
			return -1;
		}
		var fDistTraveled = 0f;
		var fTotalTime = 0f;
		
		var fSign = fDist.FSel(1f,-1f);
		fDist *= fSign;
		fSpeed *= fSign;
		fPoint *= fSign;

        var fSpeedSqr = AIUtils.Square(fSpeed);
		var fSignAcc = (fMaxSpeed-fSpeed).FSel(1f,-1f);
		var fTtAcc = fSignAcc * (fMaxSpeed-fSpeed) / fAcc;
		// Time to the peak speed of an accelerate-then-brake profile that stops exactly at fDist,
		// from v² = s²/2 + a·D. The first phase ends at whichever limit comes first.
		var fTtSpeed = Mathf.Max(0f, (0.5f*(Mathf.Sqrt(2*fSpeedSqr + 4*fAcc*fDist) - 2*fSpeed))/fAcc);
		var fTt = Mathf.Min(fTtAcc, fTtSpeed);
		
		var fDistAcc = (0.5f*fSignAcc*fAcc*AIUtils.Square(fTt) + fSpeed*fTt);
		var fSpeedAcc = fSpeed + fSignAcc*fAcc*fTt;
		
		// the point is reached while still accelerating
		var bPreZero = fPoint*(fDistAcc - fPoint) <= 0f;
		if(bPreZero)
		{
			// Solves ½·a·t² + s·t = fPoint for t.
			var fTimeZero = (Mathf.Sqrt(fSpeedSqr+2*fPoint*fAcc)-fSpeed)/fAcc;
			return fTimeZero;
		}
		
		fDistTraveled += fDistAcc;
		fDist -= fDistAcc;
		fTotalTime += fTt;
		
		// The remaining distance minus braking distance is left for cruising.
		var fDistDec = 0.5f * AIUtils.Square(fSpeedAcc) / fAcc;
		var fDistConst = Mathf.Max(0f, fDist - fDistDec);
		
		// Near-zero speed gives no cruise time, which avoids dividing by zero.
		var fTtConst = (Mathf.Abs(fSpeedAcc) - 0.000001f).FSel(Mathf.Max(fDistConst/fSpeedAcc, 0f), 0f);

		var fDistConstAll = fTtConst * fSpeedAcc;
		var bPostZero = (fDistTraveled + fDistConstAll) >= fPoint;
		if(bPostZero)
		{
			// The point falls in the cruise phase at constant fSpeedAcc.
			var fTimeZero = fTt + (fPoint - fDistTraveled) / fSpeedAcc;
			return fTimeZero;
		}
		
		fDistTraveled += fDistConstAll;
		fTotalTime += fTtConst;
	
		var fTtDec = Mathf.Abs(fSpeedAcc) / fAcc;
		var fDistDecAll = -0.5f * fAcc * AIUtils.Square(fTtDec) + fSpeedAcc * fTtDec;
		if((fDistTraveled + fDistDecAll) >= fPoint)
		{
			// Speed at the point from v² = V² - 2a·d, then the time to slow from V to v.
			var fVLine = Mathf.Sqrt(AIUtils.Square(fSpeedAcc)-2f*fAcc*(fPoint-fDistTraveled));
			var fTtLine = (fVLine-fSpeedAcc)/-fAcc;
			return fTotalTime + fTtLine;
		}

		return -1f;
	}
}
