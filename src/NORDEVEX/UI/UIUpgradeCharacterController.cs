/*
 * Lets a gamepad or keyboard move focus on the upgrade screen between the items in
 * UIUpgradeCharacter.ItemList, the Back button and the Refund button. Update runs only while the
 * screen allows movement and the list is not empty. Focus is kept in isButtonBack and
 * isButtonRefund, mirrored by the buttons' UIHandlePointer hover flags, while item focus is
 * CurrentItem. Vertical input steps through the list at a throttled rate and drops onto Back past
 * the last item. From a button, up returns to the last item and left or right swaps the two
 * buttons. "Select" activates whatever has focus.
 */
using System.Collections;
using UnityEngine;
using VContainer;
using NORDEVEX;
using UnityEngine.Events;

namespace NORDEVEX.UI
{

	public class UIUpgradeCharacterController : MonoBehaviour
	{
		/// <summary>
		/// Throttling state, measured in unscaled time.
		/// </summary>
		private float prevActionTime;
		private Vector2 lastMoveVector;
		private int consecutiveMoveCount;
		[SerializeField]
		private float repeatDelay = 0.5f;
		[SerializeField]
		private float inputActionsPerSecond = 10f;
		/// <summary>
		/// Realtime seconds that axis navigation stays paused after leaving the buttons, so the
		/// same press does not also step up the list.
		/// </summary>
		[SerializeField]
		private float timeDelayMove;
		private UIUpgradeCharacter _uIUpgradeCharacter;
		private UIHandlePointer highlightButtonBack;
		private UIHandlePointer highlightButtonRefund;
		private ISoundPlayer _soundPlayer;
		private ICursorManager _cursorManager;
		private bool isButtonBack;
		private bool isButtonRefund;
		private bool isMove;
		void Start()
		{
			// Needs a UIUpgradeCharacter on this GameObject and a UIHandlePointer on both of its
			// buttons.
			_uIUpgradeCharacter = GetComponent<UIUpgradeCharacter>();
			highlightButtonBack = _uIUpgradeCharacter.ButtonBack.GetComponent<UIHandlePointer>();
			highlightButtonRefund = _uIUpgradeCharacter.ButtonRefund.GetComponent<UIHandlePointer>();
			_soundPlayer = CoreLifetimeScope.SharedContainer.Resolve<ISoundPlayer>();
			_cursorManager = CoreLifetimeScope.SharedContainer.Resolve<ICursorManager>();
			highlightButtonBack.IsHover = false;
			highlightButtonRefund.IsHover = false;
		}
		void Update()
		{
			if (!_uIUpgradeCharacter.CanMove) return;
			if (_uIUpgradeCharacter.ItemList.Count <= 0) return;
			// On switching to mouse control, button focus and item hover are dropped and the frame
			// ends.
			if (_cursorManager.GameControlState == NORDEVEX.ControlState.Mouse)
			{
				if (isButtonBack || isButtonRefund)
				{
					ResetController();
					return;
				}
			}

			HandleBackButton();
			HandleRefundButton();
			HandlePressUpgrade();
			HandleMoveButton();
			// HandleMoveButton may have just set isMove, and that skips list navigation this
			// frame.
			if (isMove) return;
			HandleAxisController();
		}
		void HandleBackButton()
		{
			// Back fires only while no item is hovered; the same holds for Refund below.
			if (!isButtonBack || _uIUpgradeCharacter.CurrentItem != null) return;
			if (UIGetInputRewired.Instance.GetButtonDown("Select"))
			{
				_uIUpgradeCharacter.ButtonBack.onClick?.Invoke();
			}
		}
		void HandleRefundButton()
		{
			if (!isButtonRefund || _uIUpgradeCharacter.CurrentItem != null) return;
			if (UIGetInputRewired.Instance.GetButtonDown("Select"))
			{
				_uIUpgradeCharacter.ButtonRefund.onClick?.Invoke();
			}
		}
		void HandlePressUpgrade()
		{
			if (isButtonBack || isButtonRefund || _uIUpgradeCharacter.CurrentItem == null) return;
			if (UIGetInputRewired.Instance.GetButtonDown("Select"))
			{
				_uIUpgradeCharacter.CurrentItem.PerformUpgrade();
			}
		}

		void HandleAxisController()
		{
			// Unscaled time keeps throttling working while timeScale is 0.
			float currentTime = Time.unscaledTime;
			Vector2 navigationVectory = Utilities.GetNavigationVector();
			if (Mathf.Approximately(navigationVectory.x, 0f) && Mathf.Approximately(navigationVectory.y, 0f))
			{
				consecutiveMoveCount = 0;
				return;
			}
			// A positive dot product means the stick points roughly the same way as the last move.
			bool sameAsPreviousMove = Vector2.Dot(navigationVectory, lastMoveVector) > 0;
			// With repeatDelay 0.5 and 10 actions per second, a first press moves at once. Holding
			// it waits 0.5 s for the second step, then steps every 0.1 s. Changing direction only
			// needs 0.1 s.
			if (sameAsPreviousMove && consecutiveMoveCount == 1)
			{
				if (currentTime <= prevActionTime + repeatDelay) return;
			}
			else
			{
				if (currentTime <= prevActionTime + (1f / inputActionsPerSecond)) return;
			}
			if (navigationVectory != Vector2.zero)
			{
				// Only the vertical part navigates; horizontal input just updates the timing
				// state.
				if (navigationVectory.y != 0) HandleVerticalNavigation(navigationVectory.y);
				if (!sameAsPreviousMove)
				{
					consecutiveMoveCount = 0;
				}
				consecutiveMoveCount++;
				prevActionTime = currentTime;
				lastMoveVector = navigationVectory;
			}
			else
			{
				consecutiveMoveCount = 0;
			}
		}

		void HandleVerticalNavigation(float ver)
		{
			int index = _uIUpgradeCharacter.ItemList.FindIndex(x => _uIUpgradeCharacter.CurrentItem == x);
			// With no item hovered and no button focused, a vertical press hovers the first item.
			if (index == -1 || _uIUpgradeCharacter.CurrentItem == null)
			{
				if (!isButtonBack && !isButtonRefund)
				{
					_uIUpgradeCharacter.HoverPassiveItem(_uIUpgradeCharacter.ItemList[0]);
					isButtonBack = false;
					return;
				}
			}
			if (isButtonBack || isButtonRefund) return;
			int value = index;
			// Up from the first item wraps to the last. Down from the last item hands focus to
			// Back and clears the item hover.
			if (ver > 0)
			{
				value = index - 1;
				if (value < 0) value = _uIUpgradeCharacter.ItemList.Count - 1;
			}
			else if (ver < 0)
			{
				value = index + 1;
				// Vẫn dữ highlight ButtonBack
				if (value >= _uIUpgradeCharacter.ItemList.Count)
				{
					isButtonBack = true;
					_uIUpgradeCharacter.HoverPassiveItem(null);
					highlightButtonBack.IsHover = true;
					_soundPlayer.PlayUISound(GameSoundID.Hover);
					return;
				}
			}
			_uIUpgradeCharacter.HoverPassiveItem(_uIUpgradeCharacter.ItemList[value]);
		}

		public void HandleMoveButton()
		{
			// Unity's object bool check: stops only when both pointers are missing.
			if (!highlightButtonBack && !highlightButtonRefund) return;
			var navigation = Utilities.GetNavigationVector();
			if (isButtonBack || isButtonRefund)
			{
				// Up from either button hovers the last item, clears both buttons and starts
				// DelayMove.
				if (navigation.y > 0 && _uIUpgradeCharacter.CurrentItem == null)
				{
					int length = _uIUpgradeCharacter.ItemList.Count;
					_uIUpgradeCharacter.HoverPassiveItem(_uIUpgradeCharacter.ItemList[length - 1]);
					highlightButtonBack.IsHover = false;
					isButtonBack = false;
					highlightButtonRefund.IsHover = false;
					isButtonRefund = false;
					StartCoroutine(DelayMove());
					return;
				}
			}
			// Right moves from Back to Refund and left moves back; each fires once because the
			// flag flips.
			if (isButtonBack && navigation.x > 0 && _uIUpgradeCharacter.CurrentItem == null)
			{
				HighlightButtonRefund();
				return;
			}
			else if (isButtonRefund && navigation.x < 0 && _uIUpgradeCharacter.CurrentItem == null)
			{
				HighlightButtonBack();
				return;
			}
		}
		public void OutButtonBack()
		{
			isButtonBack = false;
			highlightButtonBack.IsHover = false;
		}

		public void OutButtonRefund()
		{
			isButtonRefund = false;
			highlightButtonRefund.IsHover = false;
		}

		/// <summary>
		/// Back and Refund focus are mutually exclusive; each switch plays the hover sound.
		/// </summary>
		public void HighlightButtonBack()
		{
			highlightButtonRefund.IsHover = false;
			isButtonRefund = false;
			highlightButtonBack.IsHover = true;
			isButtonBack = true;
			_soundPlayer.PlayUISound(GameSoundID.Hover);
		}

		public void HighlightButtonRefund()
		{
			highlightButtonBack.IsHover = false;
			isButtonBack = false;
			highlightButtonRefund.IsHover = true;
			isButtonRefund = true;
			_soundPlayer.PlayUISound(GameSoundID.Hover);
		}

		IEnumerator DelayMove()
		{
			isMove = true;
			yield return new WaitForSecondsRealtime(timeDelayMove);
			isMove = false;
		}

		/// <summary>
		/// Clears both button focuses and the item hover.
		/// </summary>
		public void ResetController()
		{
			OutButtonBack();
			OutButtonRefund();
			_uIUpgradeCharacter.HoverPassiveItem(null);
		}
	}

}
