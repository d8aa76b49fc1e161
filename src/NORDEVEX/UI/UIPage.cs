/*
 * Shows a pager's page count and current page and turns the left and right buttons off at the
 * first and last page. Page numbers come in zero-based and are shown one-based.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX.UI
{
    public class UIPage : MonoBehaviour
    {
        [SerializeField] private Button btnLeft;
        [SerializeField] private Button btnRight;

        [SerializeField] private TextMeshProUGUI maxNumberPage;
        [SerializeField] private TextMeshProUGUI currentNumberPage;

        public Button BtnLeft => btnLeft;
        public Button BtnRight => btnRight;

        public void SetupUI(int _currentNumberPage, int _maxNumberPage)
        {
            maxNumberPage.text = _maxNumberPage.ToString();
            UpdateCurrentNumberPage(_currentNumberPage, _maxNumberPage);
        }

        /// <summary>
        /// For 3 pages, index 0 shows "1" with left disabled, and index 2 shows "3" with right
        /// disabled. A single page disables both.
        /// </summary>
        public void UpdateCurrentNumberPage(int _currentNumberPage, int _maxNumberPage)
        {
            currentNumberPage.text = (_currentNumberPage + 1).ToString();
            btnLeft.interactable = _currentNumberPage + 1 == 1 ? false : true;
            btnRight.interactable = _currentNumberPage + 1 == _maxNumberPage ? false : true;
        }
    }
}
