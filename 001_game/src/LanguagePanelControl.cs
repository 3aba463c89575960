using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using game;

public class LanguagePanelControl : MonoBehaviour
{
    /// <summary>
    /// Заполняется при создании
    /// </summary>
    private List<Toggle> _languageToggles = new List<Toggle>();

    [SerializeField]
    private ToggleGroup _languageGroup;

    private bool _isAplyeble = true;

    void Awake()
    {
        // Toggle names must be language codes; only toggles belonging to this group count.
        _languageToggles.AddRange(_languageGroup.GetComponentsInChildren<Toggle>().Where(t => t.group == _languageGroup));

        // Toggles without a dictionary are hidden.
        _languageToggles.ForEach(t => { t.gameObject.SetActive(IsLanguageExist(t.name)); });
        _languageToggles.ForEach(t => t.onValueChanged.AddListener(ApplyLanguage));
    }

    /// <summary>
    /// При панели загружаем текущий языки, если язык не доступен, тогда загружаем English
    /// </summary>
    void OnEnable()
    {
        // Blocks ApplyLanguage while syncing the toggle, so opening the panel does not reload the
        // scene.
        _isAplyeble = false;
        Toggle languageToggle = _languageToggles.Find(t => t.name == TextReplaceController.GetLastOrDefaultLanguage());
        if(languageToggle == null || !languageToggle.gameObject.activeSelf)
        {
            // Falls back to the en toggle, which must exist.
            languageToggle = _languageToggles.Find(t => t.name == "en");
        }
        languageToggle.isOn = true;
        _isAplyeble = true;
    }

    /// <summary>
    /// Если метод вызывается
    /// тогда меняем весь текст и перезапускаем сцену
    /// </summary>
    /// <param name="isOn"> параметр вызова, чтобы клоны не пытались загружать язык</param>
    private void ApplyLanguage(bool isOn)
    {
        // In a group, the toggle being switched off also fires; only the one turned on acts.
        if (!isOn)
        {
            return;
        }

        if (!_isAplyeble)
        {
            return;
        }

        foreach (Toggle toggle in _languageToggles)
        {
            if (toggle.isOn)
            {
                TextReplaceController.SetLanguage(toggle.name);
                break;
            }
        }

        // Reloads the current scene so all text picks up the new language.
        SceneManager.Instance.MoveToScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, true);
    }

    private bool IsLanguageExist(string language)
    {
        return TextReplaceController.IsDictionaryExist(language);
    }
}
