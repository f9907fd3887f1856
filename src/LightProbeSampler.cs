/*
 * Samples light probes at a position and repacks the nine RGB spherical-harmonic coefficients into
 * seven Vector4 constants held in public static fields, then evaluates that packed form for a
 * normal to get a colour on the CPU. InterpolateSH must run before ShadeSH. All scratch and output
 * is static, so each call overwrites the results of the previous one.
 */
using UnityEngine;

public class LightProbeSampler
{
    public static Vector4 SHAr;
    public static Vector4 SHAg;
    public static Vector4 SHAb;
    public static Vector4 SHBr;
    public static Vector4 SHBg;
    public static Vector4 SHBb;
    public static Vector4 SHC;

    /// <summary>
    /// Read as nine coefficients, with red, green and blue adjacent for each coefficient.
    /// </summary>
    private static float[] _probe = new float[27];
    private static float[,] _sh = new float[9, 3];
    private static Vector4[] _vCoeff = new Vector4[3];
    private static Vector3 _x1 = Vector3.zero;
    private static Vector3 _x2 = Vector3.zero;
    private static Vector3 _x3 = Vector3.zero;
    private static Vector4 _vB = Vector4.zero;
    private static float _vC = 0f;
    private static Vector3 _sample = Vector4.zero;
    private static Color _result = Color.black;

    /// <summary>
    /// Basis normalisations scaled by 1, 2/3 and 1/4 per band, e.g. fC0 ≈ 0.282 and fC1 = 0.489 *
    /// 2/3 ≈ 0.326.
    /// </summary>
    private static float SqrtPI = Mathf.Sqrt(Mathf.PI);
    private static float fC0 = 1.0f / (2.0f * SqrtPI);
    private static float fC1 = Mathf.Sqrt(3.0f) / (3.0f * SqrtPI);
    private static float fC2 = Mathf.Sqrt(15.0f) / (8.0f * SqrtPI);
    private static float fC3 = Mathf.Sqrt(5.0f) / (16.0f * SqrtPI);
    private static float fC4 = 0.5f * fC2;

    public static void InterpolateSH(Vector3 position, Renderer renderer)
    {
        LightmapSettings.lightProbes.GetInterpolatedLightProbe(position, renderer, _probe);

        int k = 0;
        for (int i = 0; i < 9; i++)
            for (int j = 0; j < 3; j++)
            {
                _sh[i, j] = _probe[k];
                k++;
            }

        for (int j = 0; j < 3; j++)
        {
            _vCoeff[j].x = -fC1 * _sh[3, j];
            _vCoeff[j].y = -fC1 * _sh[1, j];
            _vCoeff[j].z = fC1 * _sh[2, j];
            // fC3 * sh6 is subtracted here because SHB.z carries 3 * fC3 * sh6 against z squared,
            // and the two together give fC3 * sh6 * (3z² - 1).
            _vCoeff[j].w = fC0 * _sh[0, j] - fC3 * _sh[6, j];
        }
        SHAr = _vCoeff[0];
        SHAg = _vCoeff[1];
        SHAb = _vCoeff[2];

        for (int j = 0; j < 3; j++)
        {
            _vCoeff[j].x = fC2 * _sh[4, j];
            _vCoeff[j].y = -fC2 * _sh[5, j];
            _vCoeff[j].z = 3.0f * fC3 * _sh[6, j];
            _vCoeff[j].w = -fC2 * _sh[7, j];
        }
        SHBr = _vCoeff[0];
        SHBg = _vCoeff[1];
        SHBb = _vCoeff[2];

        _vCoeff[0].x = fC4 * _sh[8, 0];
        _vCoeff[0].y = fC4 * _sh[8, 1];
        _vCoeff[0].z = fC4 * _sh[8, 2];
        _vCoeff[0].w = 1.0f;
        SHC = _vCoeff[0];

    }

    /// <summary>
    /// A normal of (0, 0, 1) with only red coefficient 2 set to 1 gives red = fC1 ≈ 0.326;
    /// assigning SHC * _vC to a Vector3 drops SHC.w.
    /// </summary>
    public static Color ShadeSH(Vector3 normal)
    {
        _x1 = Vector3.zero;
        _x2 = Vector3.zero;
        _x3 = Vector3.zero;
        // Vector3.Dot on Vector4 arguments drops w, so the constant term in SHA*.w is added separately.
        _x1.x = Vector3.Dot(SHAr, normal) + SHAr.w;
        _x1.y = Vector3.Dot(SHAg, normal) + SHAg.w;
        _x1.z = Vector3.Dot(SHAb, normal) + SHAb.w;
        _vB.x = normal.x * normal.y;
        _vB.y = normal.y * normal.z;
        _vB.z = normal.z * normal.z;
        _vB.w = normal.z * normal.x;
        _x2.x = Vector4.Dot(SHBr, _vB);
        _x2.y = Vector4.Dot(SHBg, _vB);
        _x2.z = Vector4.Dot(SHBb, _vB);
        _vC = normal.x * normal.x - normal.y * normal.y;
        _x3 = SHC * _vC;
        _sample = _x1 + _x2 + _x3;

        // Abs turns a negative sum such as -0.1 into 0.1 rather than clamping it to 0.
        _result.r = Mathf.Abs(_sample.x);
        _result.g = Mathf.Abs(_sample.y);
        _result.b = Mathf.Abs(_sample.z);
        _result.a = 1.0f;
        return _result;
    }

}
