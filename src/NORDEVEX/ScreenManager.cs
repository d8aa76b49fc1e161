/*
 * Shows UI screens by ID. On Start it shows the main menu. ShowScreen walks the serialized list,
 * calling Show on every screen whose ScreenID matches and Hide on the rest.
 */
using System.Collections.Generic;
using NORDEVEX.UI;
using UnityEngine;

namespace NORDEVEX
{
    public class ScreenManager : MonoBehaviour
    {

        [SerializeField] private List<UIScreenBase> screenList;
        [SerializeField] private UIMainMenuScreen _mainMenuScreen;

        private void Awake()
        {

        }

        private void Start()
        {
            ShowScreen(ScreenID.MainMenu);
        }

        public void ShowScreen(ScreenID screenID)
        {
            screenList.ForEach(x =>
            {
                if (x.ScreenID != screenID)
                {
                    x.Hide();
                    return;
                }
                
                x.Show();
            });
        }

        /// <summary>
        /// Hides every screen except those with the given ID, which are left in their current state
        /// rather than shown.
        /// </summary>
        private void HideAllScreens(ScreenID exceptionScreenID)
        {
            screenList.ForEach(x =>
            {
                if (x.ScreenID != exceptionScreenID)
                {
                    x.Hide();
                }
				
            });
        }
  
    }

}
