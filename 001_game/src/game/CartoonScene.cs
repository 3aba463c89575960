/*
 * Plays a captioned story in which child i is the picture for Texts[i]. Each caption advances
 * after SingleStringTime seconds or on a mouse release. After the last caption it hands over to
 * NextCartoon, or loads the scene stored under "AfterCartooneScene" and reports the story as
 * watched.
 */
using System.Collections.Generic;
using drateNex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace game 
{
	public class CartoonScene : MonoBehaviour {

		string NextScene;
		
		public List<string> Texts;
		public CartoonScene NextCartoon;
		public int Level;
		public bool isBeforeLevel;
		
		private Text outText;
		private int current_string;

		List<GameObject> scenes = new List<GameObject>();
	
		private float taimer;
        public float SingleStringTime =10f;
		private bool isNextSceneActive;

		void Start()
		{
			//loads next scene name after cartoon is over
			NextScene = ProfileManager.GetString("AfterCartooneScene", "");
			// Texts holds lookup keys, which are replaced in place with localized strings.
			TranslateStrings();
			
			outText = transform.parent.Find("Text").GetComponent<Text>();
			for (int i = 0; i < Texts.Count; ++i)
			{
				scenes.Add(transform.GetChild(i).gameObject);
                scenes[i].SetActive(false);
            }
			
			
			// With no texts, Start stops here. The first Update then moves past the end (index 1
			// against a count of 0) and leaves the cartoon at once.
			if (Texts.Count <= 0)
				return;
                
            current_string = 0;
			outText.text = Texts[current_string];
            scenes[current_string].SetActive(true);

            taimer= 0;
        }

		void TranslateStrings()
		{
			for (int i = 0; i < Texts.Count; i++)
			{
				Texts[i] = TextReplaceController.GetTextByKey(Texts[i]);
			}
		}


		void Update()
		{
            taimer += Time.deltaTime;
			if (taimer >= SingleStringTime || Input.GetMouseButtonUp(0))
			{				
				OpenNextScene();
			}
		}
		void ShowNextScene()
		{
			outText.text = "";
			if (!gameObject.activeSelf)
				return;
			if (isNextSceneActive)
				return;
			isNextSceneActive = true;

			if (NextCartoon)
			{
				ShowNextCartoon();
			}
			else
			{
				SceneManager.Instance.MoveToScene(NextScene, false);
				SendEvent(false);
			}
		}
		void ShowNextCartoon()
		{
			if (!NextCartoon)
				return;
			NextCartoon.gameObject.SetActive(true);
			gameObject.SetActive(false);
		}

		public void OpenNextScene()
		{
			current_string++;
			if (current_string >= Texts.Count)
			{
				ShowNextScene();
				return;
			}
			// Earlier pictures are not deactivated, so they stay active alongside the new one.
			scenes[current_string].SetActive(true);
			outText.text = Texts[current_string];
			taimer = 0;
		}
			
		public void SkipCartoon()
		{
			// A skip reports the story as skipped and leaves for the stored scene directly,
			// without going through any following cartoon. It shares ShowNextScene's guard, so
			// the same release can't leave twice.
			if (isNextSceneActive)
				return;
			isNextSceneActive = true;
			SendEvent(true);
			SceneManager.Instance.MoveToScene(NextScene, false);
		}

		void SendEvent(bool isSkipped)
		{
			GhController.EventHandler.OnStoryFinished(Level, isSkipped, isBeforeLevel);
		}
	}
}
