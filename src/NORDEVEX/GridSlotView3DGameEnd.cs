/*
 * Drives a grid slot's mesh material through a shared MaterialPropertyBlock. SetState picks a
 * color for each slot state, and SetAnimShow plays a DOTween reveal that writes slide, scale or
 * fade shader parameters on every update. SetAnimShow owns one Sequence at a time and replaces any
 * running one. ShowUpTween's callbacks switch the effect flags on at start and off at completion,
 * so the slot ends in its normal look. Methods that touch the renderer return early or skip their
 * writes when _meshRenderer is null.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq;
using NORDEVEX.UI;

namespace NORDEVEX
{
    [RequireComponent(typeof(MeshRenderer))]
    public class GridSlotView3DGameEnd : GridSlotView3D
    {
        /// <summary>
        /// Shader property IDs are resolved once per type, so the per-frame SetFloat calls avoid
        /// string lookups.
        /// </summary>
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        private static readonly int TextureID = Shader.PropertyToID("_Texture");
        private static readonly int UseSlide = Shader.PropertyToID("_UseSlide");
        private static readonly int FillRate = Shader.PropertyToID("_FillRate");
        private static readonly int InverseSide = Shader.PropertyToID("_InverseSide");
        private static readonly int UseScale = Shader.PropertyToID("_UseScale");
        private static readonly int Progress = Shader.PropertyToID("_Progress");
        private static readonly int UseFade = Shader.PropertyToID("_UseFade");
        private static readonly int Visibility = Shader.PropertyToID("_Visibility");
        private static readonly int LeftSide = Shader.PropertyToID("_LeftFade");
        private static readonly int RightSide = Shader.PropertyToID("_RightFade");
        private static readonly int TopSide = Shader.PropertyToID("_TopFade");
        private static readonly int BottomSide = Shader.PropertyToID("_BottomFade");
        /// <summary>
        /// The reveal this slot currently owns; it stays null until the first SetAnimShow call.
        /// </summary>
        private Sequence _sequence;

        /// <summary>
        /// All three states use the same background texture and differ only by color; any other
        /// state leaves the property block unchanged.
        /// </summary>
        public override void SetState(SlotState state)
        {
            if (_meshRenderer == null)
            {
                return;
            }

            switch (state)
            {
                case SlotState.Free:
                    _mpb.SetColor(ColorID, colorFree);
                    _mpb.SetTexture(TextureID, textureBackgroundNormal);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;

                case SlotState.Locked:
                    _mpb.SetColor(ColorID, colorLocked);
                    _mpb.SetTexture(TextureID, textureBackgroundNormal);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;

                case SlotState.Used:
                    _mpb.SetColor(ColorID, colorUsed);
                    _mpb.SetTexture(TextureID, textureBackgroundNormal);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
            }
        }

        /// <summary>
        /// Without a renderer the base connection step is skipped entirely, so nothing changes for
        /// such a slot.
        /// </summary>
        public override void ConnectGrid(List<Vector2Int> gridPositionList)
        {
            if (_meshRenderer == null)
            {
                return;
            }
            base.ConnectGrid(gridPositionList);
        }

        public void SetMaterialKeyWord(SetupCellShow setupCellShow)
        {
        }

        public void SetAnimShow(float duration, SetupCellShow setupCellShow)
        {
            // Kill() without arguments does not fire OnComplete, so FillRate is set back to 1 by
            // hand before the new reveal starts.
            if (_sequence != null)
            {
                _sequence.Kill();
                _sequence = null;
                _mpb.SetFloat(FillRate, 1);
                _meshRenderer.SetPropertyBlock(_mpb);
            }

            _sequence = DOTween.Sequence();
            _sequence.Append(ShowUpTween(duration, setupCellShow));
        }

        /// <summary>
        /// Tweens a value from 0 to 1 over duration. The getter always returns 0, so every reveal
        /// restarts from empty whatever the previous state was. The value goes to FillRate,
        /// Progress or Visibility depending on which modes are set, and the modes can combine: with
        /// useSlide and useFade both true, each update writes FillRate, then sets UseSlide to 0 and
        /// writes Visibility.
        /// </summary>
        private Tween ShowUpTween(float duration, SetupCellShow setupCellShow)
        {
            return DOTween.To(() => 0f, (value) =>
            {
                if (_meshRenderer != null)
                {
                    if (setupCellShow.useSlide)
                    {
                        _mpb.SetFloat(FillRate, value);
                        _mpb.SetFloat(InverseSide, setupCellShow.inverseSide ? 1.0f : 0.0f);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }

                    if (setupCellShow.useScale)
                    {
                        // Scale and fade set UseSlide to 0 on every update, overriding the 1 set
                        // in OnStart, so either of them wins over sliding when they are enabled
                        // together.
                        _mpb.SetFloat(UseSlide, 0.0f);
                        _mpb.SetFloat(UseScale, 1.0f);
                        _mpb.SetFloat(Progress, value);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }

                    if (setupCellShow.useFade)
                    {
                        _mpb.SetFloat(UseSlide, 0.0f);
                        _mpb.SetFloat(UseFade, 1.0f);
                        _mpb.SetFloat(Visibility, value);
                        // The four side flags choose the edges the fade runs from; each one is
                        // written as a 0 or 1 float.
                        _mpb.SetFloat(LeftSide, setupCellShow.leftFade ? 1.0f : 0.0f);
                        _mpb.SetFloat(RightSide, setupCellShow.rightFade ? 1.0f : 0.0f);
                        _mpb.SetFloat(TopSide, setupCellShow.topFade ? 1.0f : 0.0f);
                        _mpb.SetFloat(BottomSide, setupCellShow.bottomFade ? 1.0f : 0.0f);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                }
            }, 1f, duration)
            .OnStart(() =>
            {
                // This value reaches the renderer only at the next SetPropertyBlock call inside
                // the update callback.
                _mpb.SetFloat(UseSlide, 1f);
            }) // Khởi tạo
            .OnComplete(() =>
            {
                // Only the mode flags are cleared here; FillRate, Progress and Visibility stay at
                // the final value of 1.
                if (_meshRenderer != null)
                {
                    if (setupCellShow.useSlide)
                    {
                        _mpb.SetFloat(UseSlide, 0.0f);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }

                    if (setupCellShow.useScale)
                    {
                        _mpb.SetFloat(UseScale, 0.0f);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }

                    if (setupCellShow.useFade)
                    {
                        _mpb.SetFloat(UseFade, 0.0f);
                        _mpb.SetFloat(LeftSide, 0.0f);
                        _mpb.SetFloat(RightSide, 0.0f);
                        _mpb.SetFloat(TopSide, 0.0f);
                        _mpb.SetFloat(BottomSide, 0.0f);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                }
            });
        }
    }
}
