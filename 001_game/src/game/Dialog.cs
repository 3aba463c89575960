/*
 * Plays a level's dialog as a series of replicas. A LevelDialog asset named after the active scene
 * supplies the key, the first side and the speakers. Line n is looked up under the dialog key
 * followed by n and shown with speaker n-1 through the replica controller. Time is frozen while a
 * replica shows. The dialog ends when a key has no translation, when setup data is missing or when
 * the panel is hidden. Ending restores time and reports to the level event handler, with hiding
 * reported as skipped.
 */
using System;
using game;
using drateNex;
using drateNex.analytic;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
	/// <summary>
	/// Окно диалога
	/// </summary>
	public class Dialog : Panel
	{

		ActiveReplicaController replicaController;
		readonly int maxLength = 150;

		string strings_key;
		int current_string;
		bool isLeftActiv = true;

		private bool notAllText = false;
		private string textPart;
		private AudioSource audioSource;
		public AudioClip WriteClip;
		LevelDialog dialogInfo;

		

		void Awake()
		{
			replicaController = GetComponent<ActiveReplicaController>();
		}

		void Start()
		{
			MainStart(Resources.Load<LevelDialog>("Dialog/" + SceneManager.Instance.GetActiveSceneName()));
		}

		public void MainStart(LevelDialog levelDialog)
		{
			dialogInfo = levelDialog;

			if (dialogInfo == null)
			{
				Debug.Log("DialogInfo not found!");
				EndDialog();
				return;
			}
			
			audioSource = gameObject.AddComponent<AudioSource>();
			strings_key = dialogInfo.dialogKey;
			isLeftActiv = dialogInfo.dialogLeftFirst;

			// Without the localization instance, a dialog key or any speaker there is nothing to
			// show, so the story is reported finished at once.
			if (!TextReplaceController.isInstance || strings_key == "" || dialogInfo.dialogSpeakers.Count == 0)
			{
				EndDialog();
				return;
			}
						
			Open();

			current_string = 0;
			replicaController.SetFirstSide(isLeftActiv);
			ShowNextString();
		}

		/// <summary>
		/// A lookup that returns its own key counts as missing; the name then falls back to the
		/// part before the last underscore, so "guard_2" retries as "guard_name".
		/// </summary>
		private string getNameByKey(string _name)
		{
			string suff = "_name";
			string newName = TextReplaceController.GetTextByKey(_name + suff);
			if (newName != (_name + suff))
			{
				return newName;
			}
			else
			{
				_name = _name.Substring(0, _name.LastIndexOf('_'));
				return TextReplaceController.GetTextByKey(_name + suff);
			}
		}

		public void Next()
		{
			if (!gameObject.activeSelf)
				return;

			ShowNextString();
		}
		
		void ShowNextString()
		{
			if (WriteClip)
				CSoundManager.StartSound(this, audioSource, WriteClip);

			// The counter starts at 0 and is raised first, so lines are numbered from 1.
			current_string++;
			string text_key = strings_key + current_string;

			string text = text_key;

			if (TextReplaceController.isInstance)
				text = TextReplaceController.GetTextByKey(text_key);

			//if no text - end dialog
			if (text == text_key)
			{
				EndDialog();
				return;
			}

			// Lines and speakers are matched by position, so the speaker list needs an entry for
			// every translated line.
			var speaker = dialogInfo.dialogSpeakers[current_string - 1];

			string name = TextReplaceController.GetTextByKey(speaker.GetName()+"_name");
			// A line of "-" is skipped by recursing to the next line, without showing a replica; the
			// recursion sets the time scale itself, so a last "-" line does not leave the level paused.
			if (text == "-")
			{
				ShowNextString();
				return;
			}
			else
			{
				replicaController.SetReplica(text, name, speaker);
			}

			Time.timeScale = 0;
		}

		void EndDialog(bool isSkiped = false)
		{
			// Ending stops coroutines and restores normal time before closing, so the level never
			// stays paused behind a closed panel.
			StopAllCoroutines();
			Time.timeScale = 1;
			Close();

			GhController.EventHandler.OnLevelStoryFinished(GameController.CurrentLevelNumber, isSkiped);
		}

		public void HidePanel()
		{
			EndDialog(true);
		}
	}
}
