/*
 * Runs the loading screen: on start it resets the time scale to 1, waits for the between-levels
 * check, then fills a progress image at a pace derived from the scene manager's reported load
 * progress before activating the next scene. The image's first child is hidden while loading and
 * shown at the end only when the next scene name contains "evel".
 */
using drateNex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GoogleMobileAds.Api;
using drateNex.analytic;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using AppsFlyerSDK;

namespace game
{
	/// <summary>
	/// Окно загрузки уровня
	/// </summary>
	public class CLoadingScene : MonoBehaviour
	{
		public float max_timer = 3;

		public Image progress;
		private float amountSpeed = 1;

		void Start()
		{

			bool isLevel = SceneManager.Instance.next_scene.Contains("evel");

			Time.timeScale = 1;

			StartCoroutine( Load(isLevel));
		}

		private IEnumerator Load(bool isLevel)
		{
			progress.transform.GetChild(0).gameObject.SetActive(false);

			SceneManager.Instance.StartLoading();



			yield return GhController.LevelEventsIntreface.BetweenLevelsCheck();
			// Starting 0.2 s in the past keeps the first speed division away from a near-zero
			// elapsed time.
			float startTime = Time.time - 0.2f;
			progress.fillAmount = 0;
			while (progress.fillAmount < 1)
			{
				yield return null;
				// Fill speed is reported progress divided by elapsed time, so the bar follows the
				// average load rate; progress 0.5 after 1 s fills 0.5 per second.
				amountSpeed = SceneManager.Instance.GetLoadProgress() / (Time.time - startTime);
				progress.fillAmount += amountSpeed * Time.deltaTime;
			}
			progress.fillAmount = 1;

			if (isLevel)
			{
				progress.transform.GetChild(0).gameObject.SetActive(true);
			}
			SceneManager.Instance.ActivateScene();
		}
	}
}
