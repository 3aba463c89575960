/*
 * Runs the scene that holds both the main menu and the map. An "IsMenu" flag on the Animators of
 * the scene's root objects chooses which of the two is shown. Start snaps the animators to the
 * state given by GameController.CurrentMenuNumber. Later switches come from the map handlers or
 * from the main menu panel regaining input. The other public methods are button handlers that
 * forward to GhController.
 */
using System.Linq;
using drateNex;
using UnityEngine;
using UnityEngine.Events;

namespace game
{
	public class CMainMenuScene : MonoBehaviour
	{
		Animator[] animators = null;

		public void QuitGame()
		{
			Application.Quit();
		}

        void Awake()
		{
            Transform mainMenuPanel = transform.Find("MainMenuPanel");
            Panel mainMenuPanelPanel = mainMenuPanel.GetComponent<Panel>();
		    // Panel invokes this event each time it re-enables its buttons. So opening the main
		    // menu panel, or closing a child of it, flips the animators back to the menu.
		    mainMenuPanelPanel.SetCustomButtonInteraction.AddListener(MoveToMenuScene);

		    // Only root objects are searched, so Animators on nested objects are not collected.
		    animators =
		        ( from o in gameObject.scene.GetRootGameObjects() select o.GetComponent<Animator>())
		            .Where(a => a != null)
		            .ToArray();
        }

	    void Start()
	    {
	        foreach (var a in animators)
	        {
	            a.SetBool("IsMenu", GameController.CurrentMenuNumber == 0);
	            // The zero step applies the new flag and the ten-second step runs any transition
	            // to its end, so the first frame shows the settled state.
	            a.Update(0);
                a.Update(10f);
	        }

	        GameController.isNotLoading = false;

            if (GameController.CurrentMenuNumber>0)
            {
                GhController.LevelEventsIntreface.PromotionMapSceneEnforce();
                transform.Find("MapPanel").GetComponent<Panel>().Open();
            }
            else
            {
                GhController.LevelEventsIntreface.PromotionMainMenuEnforce();
            }

			foreach (var upgradableImage in FindObjectsOfType<UpgradableImage>())
			{
				upgradableImage.OffSprite();
			}
		}

		public void MoveToMapSceneStandart()
		{
			MoveToMapScene();
		}
        public void MoveToMapScene()
		{
            foreach (var a in animators)
                a.SetBool("IsMenu", false);
		}
        public void MoveToMenuScene()
		{
            foreach (var a in animators)
                a.SetBool("IsMenu", true);
		}

        public void GhButonClick()
		{
			GhController.ButonsEventHandler.GhButonClick();
		}

		public void HowToPlayClick()
		{
			GhController.ButonsEventHandler.HowToPlayClick();
		}

		public void OpenFacebook()
		{
			GhController.ButonsEventHandler.OpenFacebook();
		}

		public void ShowPayWallMainMenu()
		{
			drateNex.GhController.TryShowPayWall("main_menu", GameController.isDebugBuild);
		}
		public void ShowPayWallMap()
		{
			drateNex.GhController.TryShowPayWall("map_scene");
		}

		public void OpenSupport()
		{
			GhController.ButonsEventHandler.OpenSupport();
		}

		public void Restore()
		{
			GhController.TryRestorePurchases();
		}
	}
}
