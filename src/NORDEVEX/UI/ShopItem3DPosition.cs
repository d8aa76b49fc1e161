/*
 * Lays out the 3D shop props in a row beside a chest whose bounds can grow, and fades a spot light
 * in and out. SetupPosition copies the serialized transforms and takes per-resolution positions,
 * bounds and scale, then ResetPosition snaps everything back. CheckMoveItemPosition and
 * ArrangePosition then work out world targets in the shared _transformData cache, and MovePosition
 * applies them. OnUpdatePosition fires after each rearrangement. The light helpers share one
 * DOTween sequence, and each call kills the one before.
 */
using System;
using System.Collections.Generic;
using NORDEVEX;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX.UI
{
	public class ShopItem3DPosition : MonoBehaviour, IShopItem3DProvider
	{
		[SerializeField] private GameObject lightObject;
		/// <summary>
		/// Only the transform and item of each entry are used; SetupPosition takes the position
		/// from the resolution data by the same index.
		/// </summary>
		[SerializeField] private List<PositionShop3DData> _groupContainerSpawnPosition;
		[SerializeField] private List<PositionShop3DData> _listSpawnItem3DPosition;

		[SerializeField] private Vector2 _minMaxAxisX;
		[SerializeField] private Vector2 _minMaxAxisZ;
		[SerializeField] private float distanceFromMiddle;
		[SerializeField] private float intervalAddDistance;
		[SerializeField] private float _maxDistanceFromMiddle;
		[SerializeField] private float _offsetCenterAxisZ;
		/// <summary>
		/// Starting gap from the middle axis; ResetPosition copies it into distanceFromMiddle, so
		/// the serialized value of that field is overwritten.
		/// </summary>
		private float distanceFromMiddleOrigin = 0.6f;
		[SerializeField] private DynamicChestController _dynamicChestController;
		[SerializeField] private float durationTween = 0.5f;
		[SerializeField] private Ease ease = Ease.OutCubic;

		[Header("Spot Light")] [SerializeField]
		private Vector3 offsetLightObjectPosition;

		[SerializeField] private Vector3 offsetLightObjectRotation;
		[SerializeField] private float targetIntensity;
		[SerializeField] private float durationLight = 0.5f;

		private List<PositionShop3DData> groupContainerSpawnPosition = new List<PositionShop3DData>();
		private List<PositionShop3DData> listSpawnItem3DPosition = new List<PositionShop3DData>();

		private Vector2 minMaxAxisX;
		private Vector2 minMaxAxisZ;
		private float offsetCenterAxisZ;
		private bool isScaleSpawnItem;

		private float maxDistanceFromMiddle;

		private float scaleSpawnItem;

		/// <summary>
		/// Target world positions per transform. It holds its values between rearrangements and is
		/// cleared only in ResetPosition, so repeated expansions build on earlier shifts.
		/// </summary>
		private Dictionary<Transform, Vector3> _transformData = new Dictionary<Transform, Vector3>();

		private Sequence _lightSequence;

		public List<PositionShop3DData> GroupListItemSpawnPosition => groupContainerSpawnPosition;
		public List<PositionShop3DData> Items3DPositionSpawn => listSpawnItem3DPosition;

		public GameObject LightObject => lightObject;
		/// <summary>
		/// Calls GetComponent on every access and returns null when no light object is assigned.
		/// </summary>
		public Light Light => (lightObject == null) ? null : lightObject.GetComponent<Light>();

		public Vector3 OffsetLightPosition => offsetLightObjectPosition;
		public Vector3 OffsetLightRotation => offsetLightObjectRotation;

		/// <summary>
		/// Both resolution lists must be at least as long as the matching serialized lists, or the
		/// index lookups throw.
		/// </summary>
		public void SetupPosition(ResolutionDefinition data, bool useTween)
		{
			scaleSpawnItem = data.shopRatioScale;

			groupContainerSpawnPosition.Clear();
			listSpawnItem3DPosition.Clear();
			for (int i = 0; i < _groupContainerSpawnPosition.Count; i++)
			{
				PositionShop3DData positionShop3DData = new PositionShop3DData();

				positionShop3DData.transform = _groupContainerSpawnPosition[i].transform;
				positionShop3DData.position = data.shopItem3DPositions.listPositionContainItemShop3D[i];
				positionShop3DData.item = _groupContainerSpawnPosition[i].item;

				groupContainerSpawnPosition.Add(positionShop3DData);
			}

			for (int i = 0; i < _listSpawnItem3DPosition.Count; i++)
			{
				PositionShop3DData positionShop3DData = new PositionShop3DData();

				positionShop3DData.transform = _listSpawnItem3DPosition[i].transform;
				positionShop3DData.position = data.shopItem3DPositions.listPositionItemShop3D[i];
				positionShop3DData.item = _listSpawnItem3DPosition[i].item;

				listSpawnItem3DPosition.Add(positionShop3DData);
			}

			minMaxAxisX = data.shopItem3DPositions.minMaxAxisX;
			minMaxAxisZ = data.shopItem3DPositions.minMaxAxisZ;
			offsetCenterAxisZ = data.shopItem3DPositions.offsetCenterAxisZ;
			maxDistanceFromMiddle = data.shopItem3DPositions.maxDistanceFromMiddle;

			ResetPosition(useTween);
		}

		public event Action OnUpdatePosition;

		public void EmitOnUpdatePosition()
		{
			OnUpdatePosition?.Invoke();
		}

		/// <summary>
		/// Snaps every prop back to its local resolution position before the chest check runs
		/// again. A shopRatioScale of 0.2 gives each spawned item a scale of (0.8, 0.8, 0.8).
		/// </summary>
		public void ResetPosition(bool useTween = true)
		{
			if (groupContainerSpawnPosition.Count == 0 && listSpawnItem3DPosition.Count == 0)
				return;

			foreach (var item in groupContainerSpawnPosition)
			{
				item.transform.localPosition = item.position;
			}

			foreach (var item in listSpawnItem3DPosition)
			{
				item.transform.localPosition = item.position;
				item.transform.localScale = Vector3.one - new Vector3(scaleSpawnItem, scaleSpawnItem, scaleSpawnItem);
			}

			distanceFromMiddle = distanceFromMiddleOrigin;

			// Clearing the cache makes the next check start from the transforms' current world
			// positions.
			_transformData.Clear();
			CheckMoveItemPosition(useTween);
		}

		public void SetLightObject(Vector3 position, Quaternion rotation)
		{
			if (LightObject)
			{
				LightObject.transform.position = position;
				LightObject.transform.rotation = rotation;
			}
		}

		/// <summary>
		/// The light is turned on first, and the tween then raises intensity from its current value
		/// to targetIntensity.
		/// </summary>
		public void StartLight()
		{
			if (Light)
			{
				LightObject.SetActive(true);

				if (_lightSequence != null)
				{
					_lightSequence.Kill();
					_lightSequence = null;
				}

				_lightSequence = SetLight(targetIntensity);
			}
		}

		public void EndLight()
		{
			if (Light)
			{
				if (_lightSequence != null)
				{
					_lightSequence.Kill();
					_lightSequence = null;
				}

				// Fades to zero and deactivates the light object when the tween completes.
				_lightSequence = SetLight(0, false);
			}
		}

		private Sequence SetLight(float targetValue, bool setActive = true)
		{
			Sequence twenSequence = DOTween.Sequence();

			// The start value is read once, so the tween runs from the intensity at the moment of
			// the call.
			float currentValue = Light.intensity;

			Tween tween = DOTween.To(() => currentValue, x => { Light.intensity = x; }, targetValue, durationLight)
				.OnComplete(() => { LightObject.SetActive(setActive); });

			twenSequence.Append(tween);

			return twenSequence;
		}

		private void Awake()
		{
			// Expects a light object that has a Light component, since Light is used without a
			// null check here.
			Light.intensity = 0;
			LightObject.SetActive(false);
		}

		public void HandleOnExpansion()
		{
			if (groupContainerSpawnPosition.Count == 0 && listSpawnItem3DPosition.Count == 0)
				return;

			CheckMoveItemPosition(true);
		}

		/// <summary>
		/// Nothing moves unless group entry 2 reaches past the chest's left edge. For example, with
		/// a chest center x of 0 and width 4, the edge is -2. With minMaxAxisX.y = 1 and a cached x
		/// of -2.5, the sum -1.5 is greater than -2, so x becomes -3.
		/// </summary>
		private void CheckMoveItemPosition(bool useTween)
		{
			if (_dynamicChestController == null)
				return;

			Bounds currentBounds = _dynamicChestController.CurrentBounds;
			Vector3 center = currentBounds.center;
			float width = currentBounds.size.x;
			var minAxisX = center.x - (width / 2);

			// This local holds group entry 2, which ArrangePosition calls parentPosition. The
			// unqualified name refers to the local and this.distanceFromMiddle to the gap field.
			Transform distanceFromMiddle = groupContainerSpawnPosition[2].transform;

			if (!_transformData.ContainsKey(distanceFromMiddle))
				SetTransformData(distanceFromMiddle, distanceFromMiddle.position);

			if ((GetTransformData(distanceFromMiddle).x + minMaxAxisX.y) > minAxisX)
			{
				Vector3 newPos = new Vector3(minAxisX - minMaxAxisX.y, GetTransformData(distanceFromMiddle).y,
					GetTransformData(distanceFromMiddle).z);
				SetTransformData(distanceFromMiddle, newPos);

				// The gap widens by one interval per shift. Because it only checks before adding,
				// it can end up one interval past maxDistanceFromMiddle.
				if (this.distanceFromMiddle < maxDistanceFromMiddle)
					this.distanceFromMiddle += intervalAddDistance;

				ArrangePosition(useTween);
				EmitOnUpdatePosition();
			}
		}

		/// <summary>
		/// Needs at least five spawn entries and three group entries. Spawn entry 2 is never
		/// positioned here.
		/// </summary>
		public void ArrangePosition(bool usingTween = true)
		{
			if (listSpawnItem3DPosition.Count <= 0 && listSpawnItem3DPosition.Count <= 0)
				return;

			Transform shopItem = listSpawnItem3DPosition[0].transform;
			Transform shopContain = listSpawnItem3DPosition[1].transform;
			Transform shopHead = listSpawnItem3DPosition[3].transform;
			Transform shopGlove = listSpawnItem3DPosition[4].transform;

			Transform axisMiddle = groupContainerSpawnPosition[0].transform;
			Transform distanceFromMiddle = groupContainerSpawnPosition[1].transform;
			Transform parentPosition = groupContainerSpawnPosition[2].transform;

			// The middle axis is always taken from its live world position and clamped to no less
			// than minMaxAxisX.x.
			SetTransformData(axisMiddle, axisMiddle.position);
			if (axisMiddle.position.x < minMaxAxisX.x)
			{
				Vector3 newAxisMiddle = new Vector3(minMaxAxisX.x, axisMiddle.position.y, axisMiddle.position.z);
				SetTransformData(axisMiddle, newAxisMiddle);
			}

			// The middle point is placed halfway between the axis and the parent on x, and at the
			// chest center z plus the offset.
			var newAxisPosX = (GetTransformData(axisMiddle).x + GetTransformData(parentPosition).x) / 2;
			var newAxisPosZ = _dynamicChestController.CurrentBounds.center.z + offsetCenterAxisZ;
			Vector3 distanceFromMiddlePos = new Vector3(newAxisPosX, distanceFromMiddle.position.y, newAxisPosZ);
			SetTransformData(distanceFromMiddle, distanceFromMiddlePos);

			// The glove goes one gap in front of the middle and the contain one gap behind it.
			// With a middle z of 0 and a gap of 0.6, that gives 0.6 and -0.6 before clamping to
			// minMaxAxisZ.
			Vector3 shopGlovePos = new Vector3(
				shopGlove.localPosition.x + GetTransformData(parentPosition).x,
				shopGlove.position.y,
				GetTransformData(distanceFromMiddle).z + this.distanceFromMiddle);
			SetTransformData(shopGlove, shopGlovePos);

			if (GetTransformData(shopGlove).z > minMaxAxisZ.y)
			{
				Vector3 newShopGlovePos = new Vector3(
					shopGlove.localPosition.x + GetTransformData(parentPosition).x,
					GetTransformData(shopGlove).y,
					minMaxAxisZ.y);
				SetTransformData(shopGlove, newShopGlovePos);
			}

			Vector3 shopContainPos = new Vector3(GetTransformData(parentPosition).x, shopContain.position.y,
				GetTransformData(distanceFromMiddle).z - this.distanceFromMiddle);
			SetTransformData(shopContain, shopContainPos);

			if (GetTransformData(shopContain).z < minMaxAxisZ.x)
			{
				Vector3 newShopContainPos = new Vector3(
					shopContain.localPosition.x + GetTransformData(parentPosition).x,
					GetTransformData(shopContain).y,
					minMaxAxisZ.x);
				SetTransformData(shopContain, newShopContainPos);
			}

			// Item and head keep their x and y and line up in z with contain and glove.
			Vector3 shopItemPos = new Vector3(
				shopItem.position.x,
				shopItem.position.y,
				GetTransformData(shopContain).z);
			SetTransformData(shopItem, shopItemPos);

			Vector3 shopHeadPos = new Vector3(
				shopHead.position.x,
				shopHead.position.y,
				GetTransformData(shopGlove).z);
			SetTransformData(shopHead, shopHeadPos);

			// Moves every cached transform, including the parent and the axis, not only the ones
			// set in this call.
			MovePosition(usingTween);
		}

		private void MovePosition(bool usingTween)
		{
			foreach (KeyValuePair<Transform, Vector3> item in _transformData)
			{
				// DOMove tweens the world position, matching the world-space values in the cache.
				if (usingTween)
					item.Key.DOMove(item.Value, durationTween).SetEase(ease);
				else
					item.Key.position = item.Value;
			}
		}

		private void SetTransformData(Transform transform, Vector3 position)
		{
			if (!_transformData.ContainsKey(transform))
				_transformData.Add(transform, position);
			else
				_transformData[transform] = position;
		}

		/// <summary>
		/// Falls back to the live world position for transforms that are not in the cache yet.
		/// </summary>
		private Vector3 GetTransformData(Transform transform)
		{
			if (_transformData.ContainsKey(transform))
				return _transformData[transform];

			return transform.position;
		}
	}
}
