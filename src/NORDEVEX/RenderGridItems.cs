/*
 * MonoBehaviour that renders inventory items' grid prefabs to PNG files. For each item it
 * instantiates the prefab under itself and aims an orthographic camera through a pivot sized to
 * the item's cell footprint. It renders into a temporary RenderTexture, reads the pixels back and
 * writes them under folderPath. Single items are chosen by data or by manifest index.
 * RenderAllItems walks the whole manifest and destroys each instance afterwards. Per-item render
 * profiles can override angle, rotation, camera position and size.
 */
using System;
using System.IO;
using UnityEngine;

namespace NORDEVEX
{
    public class RenderGridItems : MonoBehaviour
    {
        [SerializeField] private Camera cam;
        [SerializeField] private Transform camOrigin;
        [SerializeField] private float fixedCameraAngle = 85f;
        [SerializeField] private bool useFixedCameraAngle;
        /// <summary>
        /// When no fixed angle is used, this is indexed by item height, so it needs an entry for
        /// every height found in the manifest.
        /// </summary>
        [SerializeField] private float[] camAngles;
        [SerializeField] private InventoryItemManifest inventoryItemsManifest;
        /// <summary>
        /// Pixels per grid cell. A 2x3 item at 100 renders to 200 by 300 pixels.
        /// </summary>
        [SerializeField] private int cellSize = 100;

        [SerializeField] private Vector3 defaultCameraPosition = new Vector3(0, 0, -5);
        [SerializeField] private string folderPath;
        [SerializeField] private bool keepItemAfterRendering;

        private void RenderItem(InventoryItemData itemData)
        {
            if (itemData == null)
            {
                return;
            }
            
            TakeScreenShot(itemData, keepItemAfterRendering);
            cam.targetTexture = null;
        }

        private void RenderItem(int id)
        {
            // Out-of-range indices are ignored instead of throwing.
            if (id < 0 || id >= inventoryItemsManifest.items.Count)
            {
                return;
            }

            var inventoryItemData = inventoryItemsManifest.items[id];
            TakeScreenShot(inventoryItemData, keepItemAfterRendering);
            cam.targetTexture = null;
        }
        private void RenderAllItems()
        {
            int count = inventoryItemsManifest.items.Count;
            for (int i = 0; i < count; i++)
            {
                var inventoryItemData = inventoryItemsManifest.items[i];
                // Items are never kept during a batch render, whatever keepItemAfterRendering
                // says.
                TakeScreenShot(inventoryItemData,false);
            }
            cam.targetTexture = null;
        }

        private void TakeScreenShot(InventoryItemData itemData, bool keep)
        {
            var inventoryGO = Instantiate(itemData.gridPrefab, transform);
            GridItemController controller = inventoryGO.GetComponent<GridItemController>();

            if (controller)
            {
                controller.BeforeRender();
            }

            // The pivot sits at the footprint's centre on the XZ plane, for example (1, 0, 1.5)
            // for a 2x3 item.
            var camOriginPosition = new Vector3(itemData.width / 2.0f, 0, itemData.height / 2.0f);

            float angle = useFixedCameraAngle ? fixedCameraAngle : camAngles[itemData.height];
            if (itemData.useRenderProfile && itemData.RenderProfile.overrideCameraAngle)
            {
                angle = itemData.RenderProfile.cameraAngle;
            }
            camOrigin.position = camOriginPosition; 
            camOrigin.rotation = Quaternion.Euler(angle, 0f, 0f);

            if (itemData.useRenderProfile && itemData.RenderProfile.enableRotation)
            {
                // The profile rotation goes to the first child model when there is one, otherwise
                // to the instance root.
                Transform childModelTransform = inventoryGO.transform.GetChild(0);
                if (childModelTransform != null)
                {
                    childModelTransform.rotation = Quaternion.Euler(itemData.RenderProfile.rotation);
                }
                else
                {
                    inventoryGO.transform.rotation = Quaternion.Euler(itemData.RenderProfile.rotation);
                }
            }

            if (itemData.useRenderProfile && itemData.RenderProfile.overrideCamLocalPosition)
                cam.transform.localPosition = itemData.RenderProfile.camLocalPosition;
            else
                cam.transform.localPosition = defaultCameraPosition;

            var screenShotSize = new Vector2Int(itemData.width * cellSize, itemData.height * cellSize);
            // The render target and the readback texture share the footprint size. The render
            // target has a 32-bit depth buffer.
            var renTex = new RenderTexture(screenShotSize.x, screenShotSize.y, 32);
            var tex = new Texture2D(screenShotSize.x, screenShotSize.y, TextureFormat.RGBA32, false);
            var rect = new Rect(0, 0, screenShotSize.x, screenShotSize.y);

            cam.targetTexture = renTex;
            // Making the target active lets ReadPixels copy from it after the camera renders.
            RenderTexture.active = renTex;
            // Orthographic size is half the visible height, so the item's height in cells exactly
            // fills the image. Height 3 gives 1.5 before any profile scale.
            cam.orthographicSize = itemData.height / 2f;
            if (itemData.useRenderProfile && itemData.RenderProfile.overrideCameraSize)
            {
                cam.orthographicSize = itemData.height / 2f * itemData.RenderProfile.cameraSizeScale;
            }
            cam.Render();

            tex.ReadPixels(rect, 0, 0, true);
            var bytes = tex.EncodeToPNG();
            // Targets are cleared and both textures destroyed before the file write, so they are
            // freed even if the write throws.
            RenderTexture.active = null;
            cam.targetTexture = null;
            renTex.Release();
            DestroyImmediate(renTex);
            DestroyImmediate(tex);
            var path = GetImagePath(itemData);
            try
            {
                File.WriteAllBytes(path, bytes);
            }
            catch (Exception e)
            {
                // The error is logged and rethrown so the caller sees the failure.
                Console.WriteLine("Can not write image! Error:" + e);
                throw;
            }


            if (!keep)
            {
                DestroyImmediate(inventoryGO);
            }
        }

        private string GetImagePath(InventoryItemData itemData)
        {
            string itemName = itemData.ItemID.ToString().ToLower();
            // Produces folderPath/item_<lowercase id>_<width>x<height>.png.
            var path = $"{folderPath}/item_{itemName}_{itemData.width}x{itemData.height}.png";
            return path;
        }
    }
}
