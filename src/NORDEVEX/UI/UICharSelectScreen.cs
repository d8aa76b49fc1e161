/*
 * Builds the character-selection list lazily. The first Show clears the container and creates one
 * button per manifest entry. Clicking a button stores that character in DataManager and loads the
 * "Game" scene. The _initialized flag stops later Show calls from rebuilding or duplicating the
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

namespace NORDEVEX.UI
{
    public class UICharSelectScreen : UIScreenBase
    {
        [SerializeField] private CharacterDataManifest _characterDataManifest;
        [SerializeField] private Button buttonPrefab;
        [SerializeField] private Transform containerTransform;

        private bool _initialized = false;
        
        public override void Show()
        {
            if (!_initialized) Initialization();

            base.Show();   
        }

        private void Initialization()
        {
            // Guards direct calls too, although Show already checks the same flag.
            if (_initialized) return;
            _initialized = true;

            RGUtility.ClearChildren(containerTransform);

            _characterDataManifest.list.ForEach(CreateCharacterButton);
            
        }

        private void CreateCharacterButton(CharacterData charData)
        {
            var button = Instantiate(buttonPrefab, containerTransform);
            
            button.GetComponentInChildren<TextMeshProUGUI>().text = charData.characterName;
            button.onClick.AddListener(() => 
            { 
                DataManager.Instance.SelectedCharacter = charData;
                Debug.Log("StartGame..");
                SceneManager.LoadScene("Game");
            });
        }
    }
}
