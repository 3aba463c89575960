/*
 * In-level pause menu that stops game time while enabled. Its buttons send the player to a scene,
 * optionally after a confirmation panel whose texts come from keys built from the scene name.
 */
using drateNex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace game
{
	public class InGameMenu : Panel
	{
		public void ShowSimplePanel(string scene_name)
		{
			Transform simplePanel = transform.Find("simple_panel");


			Text title = simplePanel.Find("title").GetComponent<Text>();
			title.text = TextReplaceController.GetTextByKey(scene_name + "_title");

			Text header = simplePanel.Find("PanelSmall").Find("Header").GetComponent<Text>();
			header.text = TextReplaceController.GetTextByKey(scene_name + "_header");

			simplePanel.GetComponent<Panel>().Open();

			var button = simplePanel.Find("yes_button").GetComponent<Button>();
			var btEvent = button.onClick;
			// Clearing the listeners first keeps reopened panels from stacking earlier scene
			// targets on the yes button.
			btEvent.RemoveAllListeners();
			btEvent.AddListener(() => MoveToScene(scene_name));
		}

        public void MoveToScene(string button_name)
		{
			// CartoonScene reads this key, so any cartoon started afterwards ends on the map.
			ProfileManager.SetString("AfterCartooneScene", "MapScene");
            if (button_name == "continue_button")
            {
                SceneManager.Instance.MoveToScene("MapScene", false);
            }
            else if (button_name =="Restart")
            {
                SceneManager.Instance.MoveToScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, false);
            }
            else
			{
				SceneManager.Instance.MoveToScene(button_name, false);
			}
        }
		void OnEnable()
		{
		    // Panel's Esc handling uses unscaled time, so Esc still works while the game is paused
		    // here.
		    Time.timeScale = 0f;
		}
		void OnDisable()
		{
			Time.timeScale = 1f;
		}
	}
}
