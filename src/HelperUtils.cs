/*
 * Static helpers for shortening button and label text to a pixel width, dividing without a
 * zero-divisor result, and detecting atlas sprites that are missing or fully transparent.
 * EnsureStringComponentWidth dispatches to the button or label variant. The transparency check
 * falls back on the MakeReadable extension when a texture cannot be read directly.
 */
using ColossalFramework.UI;
using UnityEngine;

/// <summary>
/// A utility class for our base mod. Anything that is framework/non-mod specifc should be written here.
/// </summary>
public class HelperUtils
{
    #region Public methods

    /// <summary>
    /// Components that are neither UIButton nor UILabel are left unchanged.
    /// </summary>
    public static void EnsureStringComponentWidth(UIComponent comp, int maxWidth, string trailingCharacters, bool updateTooltip = true)
    {
        if (comp is UIButton)
        {
            var button = comp as UIButton;
            if (button != null)
            {
                EnsureButtonWidth(button, maxWidth, trailingCharacters, updateTooltip);
            }
        }
        if (comp is UILabel)
        {
            var label = comp as UILabel;
            if (label != null)
            {
                EnsureLabelWidth(label, maxWidth, trailingCharacters, updateTooltip);
            }
        }
    }

    /// <summary>
    /// Returns 0 instead of infinity or NaN when b is zero: SafeDivide(5, 0) is 0 and SafeDivide(5,
    /// 2) is 2.5.
    /// </summary>
    public static float SafeDivide(float a, float b)
    {
        if (b == 0.0f)
        {
            return 0.0f;
        }

        return a/b;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// This is needed since for some reason the text length (20+ pixels on the right is needed in some cases).
    /// </summary>
    private static void EnsureButtonWidth(UIButton button, int maxWidth, string trailingCharacters, bool updateTooltip = true)
    {
        // The tooltip is cleared first and set to the full text only if the button is wider than
        // maxWidth before any trimming, so a text that fits never keeps an old tooltip.
        if (updateTooltip)
        {
            button.tooltip = string.Empty;
            if (button.width > maxWidth)
            {
                button.tooltip = button.text;
            }
        }

        var currentText = button.text;

        // Each pass drops trailingCharacters.Length + 1 characters, trims whitespace and
        // re-appends trailingCharacters, so the text loses one character plus any exposed
        // whitespace per pass. With "..." and "Residential" the text becomes "Residen..." and then
        // "Reside...". The loop ends only when the width, measured again after each text change,
        // is no longer above maxWidth.
        while (button.width > maxWidth)
        {
            currentText = currentText.Substring(0, currentText.Length - (trailingCharacters.Length + 1));
            currentText = currentText.Trim();
            currentText += trailingCharacters;

            button.text = currentText;
        }
    }

    /// <summary>
    /// This is needed since for some reason the text length (20+ pixels on the right is needed in some cases).
    /// </summary>
    private static void EnsureLabelWidth(UILabel label, int maxWidth, string trailingCharacters, bool updateTooltip = true)
    {
        // Same tooltip and trimming steps as EnsureButtonWidth, applied to a label.
        if (updateTooltip)
        {
            label.tooltip = string.Empty;
            if (label.width > maxWidth)
            {
                label.tooltip = label.text;
            }
        }

        var currentText = label.text;

        while (label.width > maxWidth)
        {
            currentText = currentText.Substring(0, currentText.Length - (trailingCharacters.Length + 1));
            currentText = currentText.Trim();
            currentText += trailingCharacters;

            label.text = currentText;
        }
    }

    /// <summary>
    /// True when the atlas has no sprite of that name, the sprite has no texture, or every pixel of
    /// that texture has zero alpha.
    /// </summary>
    public static bool IsSpriteInvalid(UITextureAtlas atlas, string sprite)
    {
        return atlas[sprite] == null || atlas[sprite].texture == null || IsTextureNullOrTransparent(atlas[sprite].texture);
    }
    
    public static bool IsTextureNullOrTransparent(Texture2D tex)
    {
        if (tex == null)
        {
            return true;
        }
        // GetPixels throws UnityException on a texture that is not readable; the fallback copies
        // it through MakeReadable, checks the copy and destroys it, because the copy is a new
        // texture owned here.
        try
        {
            Color[] p = tex.GetPixels(); // throws UnityException
            return ArePixelsTransparent(p);
        }
        catch (UnityException)
        {
            var readable = tex.MakeReadable();
            if (readable == null)
            {
                return true;
            }
            var isTransparent = ArePixelsTransparent(readable.GetPixels());
            Object.Destroy(readable);
            return isTransparent;
        }
    }
    
    private static bool ArePixelsTransparent(Color[] pixels)
    {
        // Any non-zero alpha, however small, counts as visible; an empty array counts as
        // transparent.
        for (int i = 0; i < pixels.Length; i++)
        {
            if (pixels[i].a != 0)
                return false;
        }
        return true;
    }
    #endregion
}
