/*
 * Consent entry scene. It goes straight to the main menu if acceptance is stored or the PELLANO
 * build type is inactive. Otherwise its buttons open links, quit, or start a consent flow whose
 * callback stores acceptance, initializes services and checks the language. Two one-second pauses
 * come before the main menu loads.
 */
using UnityEngine;
using game;

public class PrivacyPolicyScene : MonoBehaviour
{

    void Start()
    {
        if (GameController.isDebugBuild)
        {
            Debug.LogError("On");
        }


        // "1" is the value StartGame stores once consent completes.
        if (ProfileManager.GetString("PrivacyPolicyAccepte", "") == "1" || !GameController.IsTypeActive(BUILDS_TYPE.PELLANO))
        {
            SceneManager.Instance.MoveToScene("MainMenuScene", true);
        }
    }

    public void OpenPrivacyPolicyLink()
    {
        Application.OpenURL(drateNex.GhConstants.PrivacyPolicyLink);
    }
    public void OpenTermsOfServicesLink()
    {
        Application.OpenURL(drateNex.GhConstants.TermsOfServicesLink);
    }

    public void MoveToNextScene()
    {
        drateNex.GhController.StartConsentFlow(() => {
            StartCoroutine(StartGame());
        });
    }


    private System.Collections.IEnumerator StartGame()
    {
        // Real-time waits still pass when timeScale is zero.
        yield return new WaitForSecondsRealtime(1f);

        // Stored first, so later launches skip this scene.
        ProfileManager.SetString("PrivacyPolicyAccepte", "1");
        GameInitializer.StartObraRio();

        TextReplaceController.CheckLanguage();
        drateNex.GhController.EventHandler.TryLogIn();

        yield return new WaitForSecondsRealtime(1f);

        SceneManager.Instance.MoveToScene("MainMenuScene", true);
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
