/*
 * Frames armory exhibits with a Cinemachine virtual camera and a list of plain cameras, reacting
 * to events from the EAManager found in Awake. Selecting a shelf finds a target center from the
 * shelf's collider or mesh bounds and a facing direction from its Dir, then places the camera a
 * set distance back from that center. Selecting an item works the same way around the item's
 * position, using the itemCam settings. SetCamera and SetCameraItem then pose the virtual camera,
 * put every listed camera at the shared spot, orbit the second one upward and report the shelf to
 * EAManager. Once a shelf is chosen, clicks instead raycast from the main camera and move a marker
 * sphere to the hit point.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using DuloGames.UI;
using UnityEngine;

namespace NORDEVEX.EA
{
	[Serializable]
	public class CameraProfile
	{
		public Vector3 cameraRotation;
		public Vector3 followOffset;
		public float verticalFOV = 25f;

		/// <summary>
		/// Returns false for null. The vectors use Unity's approximate Vector3 equality, while
		/// verticalFOV must match exactly.
		/// </summary>
		public bool Equal(CameraProfile other)
		{
			if (other == null) return false;
			if (other.cameraRotation != cameraRotation) return false;
			if (other.verticalFOV != verticalFOV) return false;
			if (other.followOffset != followOffset) return false;
			return true;
		}
	}

	public class CameraExhibitArmoryController : MonoBehaviour
	{
		[SerializeField]
		private Camera _cameraMain;
		[SerializeField]
		private CinemachineVirtualCamera _cinemachineVirtualCamera;
		/// <summary>
		/// Every camera here gets the same pose, and index 1 is then orbited by angleUp.
		/// </summary>
		[SerializeField]
		private List<Camera> _cameras;
		/// <summary>
		/// Looked up by ShelfType with FindIndex, so the first matching entry wins. A shelf whose
		/// type has no entry gets no camera move.
		/// </summary>
		[SerializeField]
		private List<CamShelfData> camShelfDatas;
		/// <summary>
		/// For item views, offsetFOV.x is the back-off distance, offsetFOV.y the lift along the
		/// view's up axis, and angleUp the orbit of the second camera.
		/// </summary>
		[SerializeField]
		private CamShelfData itemCam;
		/// <summary>
		/// Pitch in degrees given to the virtual camera for non-wall shelves and for every item
		/// view.
		/// </summary>
		[SerializeField]
		private float offsetRotX = 30f;
		/// <summary>
		/// Extra shift of the second camera along the facing direction, used only in item view.
		/// </summary>
		[SerializeField]
		private float offsetCamItem = 2f;
		/// <summary>
		/// Written into the virtual camera lens each time a shelf or an item is selected.
		/// </summary>
		[SerializeField]
		private float fieldOfView = 25f;
		[Header("Default Cam")]
		[SerializeField]
		private Vector3 camPosDefault;
		[SerializeField]
		private Vector3 camRotDefault;

		[Header("Sphere Test Position")]
		[SerializeField]
		private GameObject sphere;
		private EAManager _eaManager;
		public Vector3 PositionInsertModel => sphere.transform.position;
		public Camera MainCam => _cameraMain;
		public Transform TransformSphere { get => sphere.transform; }

		void Awake()
		{
			// An EAManager must exist in the scene, because the subscriptions below dereference
			// it.
			_eaManager = FindObjectOfType<EAManager>();
			sphere.SetActive(false);
			_eaManager.OnResetCam += () =>
			{
				sphere.SetActive(false);
			};
			_eaManager.OnSelectItem += HandleOnSelectItem;
			_eaManager.OnSetCamShelf += HandleSetCameraShelf;
		}

		public void SetDefaultListCam()
		{
			foreach (var cam in _cameras)
			{
				cam.transform.position = camPosDefault;
				cam.transform.rotation = Quaternion.Euler(camRotDefault);
			}
		}

		/// <summary>
		/// With no current shelf, the click selects this shelf. Otherwise the marker moves only
		/// while no UI and no item is shown.
		/// </summary>
		public void HandleOnMouseClick(ShelfArmory shelfArmory)
		{
			if (_eaManager.CurrentShelfArmory == null)
			{
				HandleSetCameraShelf(shelfArmory);
				return;
			}
			if (_eaManager.IsShowUI || _eaManager.CurrentItem)
			{
				if (sphere.activeSelf)
				{
					sphere.SetActive(false);
				}
				return;
			}
			// If the ray hits nothing, the sphere keeps its previous state and position.
			if (Physics.Raycast(_cameraMain.ScreenPointToRay(Input.mousePosition), out var hit))
			{
				Vector3 pt = hit.point;
				if (!sphere.activeSelf)
				{
					sphere.SetActive(true);
				}
				sphere.transform.position = pt;
			}
		}

		public void HandleSetCameraShelf(ShelfArmory shelfArmory)
		{
			_cinemachineVirtualCamera.m_Lens.FieldOfView = fieldOfView;
			// Colliders are switched on even when the shelf type has no camera data.
			shelfArmory.SetOnCollider(true);
			int index = camShelfDatas.FindIndex(x => x.type == shelfArmory.Type);
			if (index != -1)
			{
				CamShelfData data = camShelfDatas[index];
				// Without a renderer the camera does not move at all.
				if (shelfArmory.Renderer != null)
				{
					Vector3 boundsCenter = Vector3.zero;
					// Wall shelves use the first BoxCollider under the renderer. Mesh and skinned
					// renderers use their mesh bounds center converted to world space. Any other
					// renderer leaves the center at the origin.
					if (shelfArmory.Type == ShelfType.Wall)
					{
						boundsCenter = shelfArmory.Renderer.GetComponentInChildren<BoxCollider>().bounds.center;
					}
					else if (shelfArmory.Renderer is MeshRenderer mr)
					{
						MeshFilter mf = mr.GetComponent<MeshFilter>();
						boundsCenter = mf.transform.TransformPoint(mf.sharedMesh.bounds.center);
					}
					else if (shelfArmory.Renderer is SkinnedMeshRenderer skinnedMeshRenderer)
					{
						boundsCenter = skinnedMeshRenderer.transform.TransformPoint(skinnedMeshRenderer.sharedMesh.bounds.center);
					}
					// Any Dir not matched below keeps yaw 0 and forward. East gives 90 and right,
					// West gives -90 and left, and South gives 180 and back.
					Vector3 rot = new Vector3(0f, 0f, 0f);
					Vector3 vectorDir = Vector3.forward;
					if (shelfArmory.Dir == Dir.East)
					{
						rot = new Vector3(0f, 90f, 0f);
						vectorDir = Vector3.right;
					}
					else if (shelfArmory.Dir == Dir.West)
					{
						rot = new Vector3(0f, -90f, 0f);
						vectorDir = Vector3.left;
					}
					else if (shelfArmory.Dir == Dir.South)
					{
						rot = new Vector3(0f, 180f, 0f);
						vectorDir = Vector3.back;
					}
					// Example: center (0,1,5), offsetFOV.x 3, facing forward gives camPos
					// (0,0.8,2). The look direction (0,0.2,3) gives an up of about
					// (0,0.998,-0.067), so offsetFOV.y 1 puts camMainPos near (0,1.8,1.93).
					Vector3 camPos = boundsCenter - data.offsetFOV.x * vectorDir - new Vector3(0f, 0.2f, 0f);
					Vector3 vectorUp = Quaternion.LookRotation(Vector3.Normalize(boundsCenter - camPos)) * Vector3.up;
					Vector3 camMainPos = camPos + vectorUp * data.offsetFOV.y;
					SetCamera(rot, camMainPos, camPos, boundsCenter, shelfArmory, vectorDir);
					// Moving to a shelf view clears any selected item.
					_eaManager.CurrentItem = null;
				}
			}
		}

		/// <summary>
		/// Ignores null. Uses the current shelf, or else the first ShelfArmory on the item or its
		/// parents.
		/// </summary>
		public void HandleOnSelectItem(ItemShowArmory mouseHandler)
		{
			if (mouseHandler == null) return;
			_cinemachineVirtualCamera.m_Lens.FieldOfView = fieldOfView;
			sphere.SetActive(false);
			ShelfArmory shelfArmory = null;
			if (_eaManager.CurrentShelfArmory == null)
			{
				shelfArmory = mouseHandler.GetComponentInParent<ShelfArmory>();
			}
			else
			{
				shelfArmory = _eaManager.CurrentShelfArmory;
			}
			// Turns the shelf's colliders off while an item is framed; HandleSetCameraShelf turns
			// them back on.
			shelfArmory.SetOnCollider(false);
			Vector3 rot = new Vector3(0f, 0f, 0f);
			Vector3 vectorDir = Vector3.forward;
			if (shelfArmory.Dir == Dir.East)
			{
				rot = new Vector3(0f, 90f, 0f);
				vectorDir = Vector3.right;
			}
			else if (shelfArmory.Dir == Dir.West)
			{
				rot = new Vector3(0f, -90f, 0f);
				vectorDir = Vector3.left;
			}
			else if (shelfArmory.Dir == Dir.South)
			{
				rot = new Vector3(0f, 180f, 0f);
				vectorDir = Vector3.back;
			}
			Vector3 boundsCenter = mouseHandler.transform.position;
			// Same geometry as the shelf view, but the target is the item's position and the
			// offsets come from itemCam.
			Vector3 camPos = mouseHandler.transform.position - itemCam.offsetFOV.x * vectorDir - new Vector3(0f, 0.2f, 0f);
			Vector3 vectorUp = Quaternion.LookRotation(Vector3.Normalize(boundsCenter - camPos)) * Vector3.up;
			Vector3 camMainPos = camPos + vectorUp * itemCam.offsetFOV.y;
			SetCameraItem(rot, camMainPos, camPos, boundsCenter, shelfArmory, vectorDir);
		}

		/// <summary>
		/// Follow is cleared so Cinemachine does not drive the position set by hand. The virtual
		/// camera takes the lifted camMainPos, while the listed cameras share camPos.
		/// </summary>
		private void SetCamera(Vector3 rot, Vector3 camMainPos, Vector3 camPos, Vector3 worldPt, ShelfArmory shelfArmory, Vector3 vectorDir)
		{
			if (_cinemachineVirtualCamera == null) return;
			if (_cinemachineVirtualCamera.Follow != null)
			{
				_cinemachineVirtualCamera.Follow = null;
			}
			// Wall shelves keep a level view; other shelves are pitched down by offsetRotX.
			if (shelfArmory.Type == ShelfType.Wall)
			{
				_cinemachineVirtualCamera.transform.rotation = Quaternion.Euler(rot);
			}
			else
			{
				_cinemachineVirtualCamera.transform.rotation = Quaternion.Euler(new Vector3(offsetRotX, rot.y, rot.z));
			}
			_cinemachineVirtualCamera.transform.position = camMainPos;
			foreach (var cam in _cameras)
			{
				cam.transform.rotation = Quaternion.Euler(rot);
				cam.transform.position = camPos;
			}
			// The orbit of the second camera and SetActiveShelf happen only when the shelf type
			// has camera data.
			int index = camShelfDatas.FindIndex(x => x.type == shelfArmory.Type);
			if (index != -1)
			{
				CamShelfData data = camShelfDatas[index];
				for (int i = 0; i < _cameras.Count; i++)
				{
					// Only the second camera orbits upward by angleUp around the target point;
					// West and East shelves orbit about the z axis instead of x.
					if (i == 1)
					{
						Vector3 _vectorDir = Vector3.right;
						if (shelfArmory.Dir == Dir.West)
						{
							_vectorDir = Vector3.forward;
						}
						else if (shelfArmory.Dir == Dir.East)
						{
							_vectorDir = Vector3.back;
						}
						_cameras[i].transform.RotateAround(worldPt, _vectorDir, data.angleUp);
					}
				}
				if (_eaManager)
				{
					_eaManager.SetActiveShelf(shelfArmory);
				}
			}
		}

		/// <summary>
		/// Differs from SetCamera in four ways: it always pitches by offsetRotX, always uses
		/// itemCam.angleUp, pushes the second camera further along the facing direction, and always
		/// calls SetActiveShelf.
		/// </summary>
		private void SetCameraItem(Vector3 rot, Vector3 camMainPos, Vector3 camPos, Vector3 worldPt, ShelfArmory shelfArmory, Vector3 vectorDir)
		{
			if (_cinemachineVirtualCamera == null) return;
			if (_cinemachineVirtualCamera.Follow != null)
			{
				_cinemachineVirtualCamera.Follow = null;
			}
			_cinemachineVirtualCamera.transform.rotation = Quaternion.Euler(new Vector3(offsetRotX, rot.y, rot.z));
			_cinemachineVirtualCamera.transform.position = camMainPos;
			foreach (var cam in _cameras)
			{
				cam.transform.rotation = Quaternion.Euler(rot);
				cam.transform.position = camPos;
			}
			for (int i = 0; i < _cameras.Count; i++)
			{
				if (i == 1)
				{
					Vector3 _vectorDir = Vector3.right;
					if (shelfArmory.Dir == Dir.West)
					{
						_vectorDir = Vector3.forward;
					}
					else if (shelfArmory.Dir == Dir.East)
					{
						_vectorDir = Vector3.back;
					}
					_cameras[i].transform.RotateAround(worldPt, _vectorDir, itemCam.angleUp);
					// For example, an offsetCamItem of 2 while facing forward adds 2 to z after
					// the orbit.
					_cameras[i].transform.position += vectorDir * offsetCamItem;
				}
			}
			if (_eaManager)
			{
				_eaManager.SetActiveShelf(shelfArmory);
			}
		}
	}
}
