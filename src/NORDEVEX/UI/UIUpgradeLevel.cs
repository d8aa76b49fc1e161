/*
 * Shows one upgrade level by toggling its background image, and aims MoreMountains feedbacks at
 * that background before playing them.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
	public class UIUpgradeLevel : MonoBehaviour
	{
		[SerializeField]
		private Image background;

		private bool isOn;

		/// <summary>
		/// The setter also enables or disables the background to match.
		/// </summary>
		public bool IsOn
		{
			get
			{
				return isOn;
			}
			set
			{
				isOn = value;
				background.enabled = IsOn;
			}
		}

		/// <summary>
		/// Points every SetActive and Scale feedback at the background and leaves other feedback
		/// types as they are. Null or destroyed feedbacks are skipped by Unity's bool check.
		/// </summary>
		public void Setup(MMFeedbacks feedbacks)
		{
			if (feedbacks)
			{
				foreach (MMFeedback mmFeedback in feedbacks.Feedbacks)
				{
					if (mmFeedback is MMFeedbackSetActive mMFeedbackSetActive)
					{
						mMFeedbackSetActive.TargetGameObject = background.gameObject;
						continue;
					}

					if (mmFeedback is MMFeedbackScale mMFeedbackScale)
					{
						mMFeedbackScale.AnimateScaleTarget = background.gameObject.transform;
					}
				}
			}
		}

		public void PlayFeedBacks(MMFeedbacks feedbacks)
		{
			// Re-running Setup makes the feedbacks act on this background, even if they were last
			// aimed elsewhere.
			Setup(feedbacks);
			if (feedbacks)
			{
				feedbacks.PlayFeedbacks();
			}
		}
	}
}
