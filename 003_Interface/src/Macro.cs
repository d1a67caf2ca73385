/*
 * Static helpers for translation lookup, parsing number text with either decimal mark, finding the
 * smallest absolute axis, switching Standard-shader materials to fade blending and setting their
 * alpha, and wrapping angles into the range from -180 to 180 degrees with an optional clamp.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Macro : MonoBehaviour
{
    public static string T(string key)
    {
        // Returns null when no Localization_SOURCE instance exists.
        return Localization_SOURCE.Instance?.TranslateText(key);
    }

    /// <summary>
    /// Turns both ',' and '.' into the culture's currency decimal separator before parsing. For
    /// example, with a ',' separator, "1.5" becomes "1,5" and parses to 1.5. The input should hold
    /// at most one mark, because "1,234.5" ends up with two and Convert throws.
    /// </summary>
    public static float StoF(string value)
    {
        CultureInfo currentCulture                      = CultureInfo.CurrentCulture;
        NumberFormatInfo numberFormatInfo               = currentCulture.NumberFormat;

        return Convert.ToSingle(value.Replace(',',
                                              numberFormatInfo.CurrencyDecimalSeparator[0])
                                     .Replace('.',
                                              numberFormatInfo.CurrencyDecimalSeparator[0]),
                                currentCulture);
    }

    /// <summary>
    /// Applies the same mark replacement as StoF but returns the text without parsing it.
    /// </summary>
    public static string NormalizeFraction(string value)
    {
        CultureInfo currentCulture                      = CultureInfo.CurrentCulture;
        NumberFormatInfo numberFormatInfo               = currentCulture.NumberFormat;
        value = value.Replace(',', numberFormatInfo.CurrencyDecimalSeparator[0]);
        value = value.Replace('.',numberFormatInfo.CurrencyDecimalSeparator[0]);
        return value;
    }

    /// <summary>
    /// Compares absolute values, and ties keep the earlier axis. For example, (-3, 2, 5) gives 2.
    /// </summary>
    public static float SmallestAxis(Vector3 v)
    {
        float r = Mathf.Abs(v.x);
        if(Mathf.Abs(v.y)<r)
        r=Mathf.Abs(v.y);
        if(Mathf.Abs(v.z)<r)
        r = Mathf.Abs(v.z);

        return r;
    }

    /// <summary>
    /// Uses the Standard shader's Fade mode (value 2), blends with source alpha against one minus
    /// source alpha, and moves the material to the transparent render queue (3000).
    /// </summary>
    public static void ChangeMaterialsModeToFadeMode(Material[] mats)
    {
          foreach (var tempMaterial in mats)
          {
             tempMaterial.SetFloat("_Mode", 2);
             tempMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
             tempMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
             tempMaterial.DisableKeyword("_ALPHATEST_ON");
             tempMaterial.EnableKeyword("_ALPHABLEND_ON");
             tempMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
             tempMaterial.renderQueue = 3000;
          }
    }

    /// <summary>
    /// Keeps each material's RGB and replaces only its alpha.
    /// </summary>
    public static void SetMaterialAlpha(Material[] mats,float value)
    {
          foreach (var tempMaterial in mats)
          {
             tempMaterial.color= new Color(tempMaterial.color.r, tempMaterial.color.g, tempMaterial.color.b, value);
          }
    }
    /// <summary>
    /// Shifts each component by 360 until it falls inside the range from -180 to 180, so 370
    /// becomes 10 and -190 becomes 170. Exactly 180 and -180 stay unchanged.
    /// </summary>
    public static Vector3 ClampAngle(Vector3 value)
    {
        float x = value.x,y=value.y,z=value.z;
        for(;x > 180;)
        {
            x= x-360;
        }
            for(;y > 180;)
        {
            y= y-360;
        }
        for(;z > 180;)
        {
            z= z-360;
        }
        
        
        for(;x < -180;)
        {
            x= x+360;
        }
            for(;y < -180;)
        {
            y= y+360;
        }
        for(;z < -180;)
        {
            z= z+360;
        }

        return new Vector3(x,y,z);
    }

    /// <summary>
    /// Wraps the value first and then clamps it. With min -30 and max 30, 350 wraps to -10 and
    /// stays there, while 200 wraps to -160 and clamps to -30.
    /// </summary>
    public static float MinMaxClamp(float value, float min, float max)
    {
          value = ClampAngle(value);
          value = Mathf.Min(max, Mathf.Max(min, value));
          return value;
    }

    public static float ClampAngle(float value)
    {
        for(;value > 180;)
        {
            value= value-360;
        }
        for(;value < -180;)
        {
            value= value+360;
        }
        return value;
    }
}
