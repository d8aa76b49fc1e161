/*
 * Static UI helpers: one builds a comma-separated, localized tag label, two turn stick and D-pad
 * axes into a unit grid direction for menu navigation, and one copies a texture into a new
 * readable Texture2D. The navigation helpers read the shared input singleton and return zero while
 * no UI player is bound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NORDEVEX.UI;
using I2.Loc;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;

namespace NORDEVEX
{
    public static class Utilities
    {
        /// <summary>
        /// Returns "" for an empty list; otherwise each key is translated and the results are
        /// joined with ", ".
        /// </summary>
        public static string TagString(List<string> tagkeys)
        {
            string tagString = "";

            if (tagkeys.Count > 0)
            {
                List<string> KeywordsLocalize = tagkeys.ConvertAll(x => LocalizationManager.GetTermTranslation(x));
                // Only English and German get title case, using the en-US rules. There a null
                // translation becomes "?", while in other languages a null is kept and Join
                // renders it as an empty entry.
                if (LocalizationManager.CurrentLanguage == "English" || LocalizationManager.CurrentLanguage == "German") // add english case or other case where this is needed
                {
                    TextInfo myTI = new CultureInfo("en-US",false).TextInfo;
                    // Example: translations "fire damage" and "ice" become "Fire Damage, Ice";
                    // ToTitleCase leaves all-capital words unchanged.
                    KeywordsLocalize = KeywordsLocalize.ConvertAll(x=>x!=null?myTI.ToTitleCase(x):"?");
                }
                tagString = String.Join(", ", KeywordsLocalize);
            }

            return tagString;
        }

        /// <summary>
        /// Right stick only; returns (0,0) when no UI player exists.
        /// </summary>
        public static Vector2Int GetAlternativeNavigationVector()
        {
            bool rawInput = false;
            Vector2Int navigation = Vector2Int.zero;
            if (UIGetInputRewired.Instance.PlayerUI != null)
            {
                // Raw values are used only when the stick reads nonzero and some key or button is
                // held; otherwise the smoothed axis is read.
                if (UIGetInputRewired.Instance.GetAxisRaw("Right Horizontal") != 0f || UIGetInputRewired.Instance.GetAxisRaw("Right Vertical") != 0f)
                {
                    rawInput = Input.anyKey;
                }

                float x = rawInput ? UIGetInputRewired.Instance.GetAxisRaw("Right Horizontal") : UIGetInputRewired.Instance.GetAxis("Right Horizontal");
                float y = rawInput ? UIGetInputRewired.Instance.GetAxisRaw("Right Vertical") : UIGetInputRewired.Instance.GetAxis("Right Vertical");

                // Axes use a 0.7 dead zone: x of 0.75 gives 1 and x of 0.5 gives 0. X and y are
                // tested separately, so a diagonal can set both.
                if (x >= 0.7f)
                {
                    navigation.x = 1;

                }
                if (x <= -0.7f)
                {
                    navigation.x = -1;

                }
                if (y >= 0.7f)
                {
                    navigation.y = 1;

                }
                if (y <= -0.7f)
                {
                    navigation.y = -1;
                }

                return navigation;
            }
            else
            {
                return navigation;
            }
        }

        /// <summary>
        /// Left stick plus D-pad; a pressed D-pad direction sets its component whatever the stick
        /// reads.
        /// </summary>
        public static Vector2Int GetNavigationVector()
        {
            bool rawInput = false;
            Vector2Int navigation = Vector2Int.zero;
            if (UIGetInputRewired.Instance.PlayerUI != null)
            {
                if (UIGetInputRewired.Instance.GetAxisRaw("Left Horizontal") != 0f || UIGetInputRewired.Instance.GetAxisRaw("Left Vertical") != 0f)
                {
                    rawInput = Input.anyKey;
                }

                float x = rawInput ? UIGetInputRewired.Instance.GetAxisRaw("Left Horizontal") : UIGetInputRewired.Instance.GetAxis("Left Horizontal");
                float y = rawInput ? UIGetInputRewired.Instance.GetAxisRaw("Left Vertical") : UIGetInputRewired.Instance.GetAxis("Left Vertical");

                if (x >= 0.7f || UIGetInputRewired.Instance.GetAxisRaw("DPad Right") != 0f)
                {
                    navigation.x = 1;

                }
                // This test runs after the right test, so holding right on the stick while
                // pressing D-pad left gives -1; the same order applies to up and down.
                if (x <= -0.7f || UIGetInputRewired.Instance.GetAxisRaw("DPad Left") != 0f)
                {
                    navigation.x = -1;

                }
                if (y >= 0.7f || UIGetInputRewired.Instance.GetAxisRaw("DPad Up") != 0f)
                {
                    navigation.y = 1;

                }
                if (y <= -0.7f || UIGetInputRewired.Instance.GetAxisRaw("DPad Down") != 0f)
                {
                    navigation.y = -1;
                }
            }
            return navigation;
        }

        /// <summary>
        /// Extension method: draws the source onto a temporary render texture and reads the pixels
        /// back, giving a new CPU-readable texture of the same size in the default format, owned by
        /// the caller.
        /// </summary>
        public static Texture2D DeCompress(this Texture2D source)
        {
            var renderTex = RenderTexture.GetTemporary(
                       source.width,
                       source.height,
                       0,
                       RenderTextureFormat.Default,
                       RenderTextureReadWrite.Linear);

            Graphics.Blit(source, renderTex);
            RenderTexture previous = RenderTexture.active;
            // ReadPixels copies from the active render target, so the temporary texture must be
            // made active first; the previous target is put back afterwards.
            RenderTexture.active = renderTex;
            Texture2D readableText = new Texture2D(source.width, source.height);
            readableText.ReadPixels(new Rect(0, 0, renderTex.width, renderTex.height), 0, 0);
            readableText.Apply();
            RenderTexture.active = previous;
            // Released only after the pixels have been read and applied, so the pooled texture can
            // be reused.
            RenderTexture.ReleaseTemporary(renderTex);
            return readableText;
        }


    }
}
