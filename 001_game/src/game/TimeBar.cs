/*
 * Counts down a time budget equal to the last star level. The bar shrinks in proportion to the
 * time left, and each star collapses once time drops below its level. Star markers are placed
 * along the bar at their level's fraction of the maximum.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
	public class TimeBar : MonoBehaviour
	{
		private float MaxTime;

		[SerializeField]
		private float[] StarLevels = new float[] { 0, 700, 900, 1100 };

		private float BarMaxSize;

		[SerializeField]
		private List<RectTransform> Stars = new List<RectTransform>();

		float TimeLeft;

		[SerializeField]
		private RectTransform Bar;

		void Awake ()
		{
			MaxTime = StarLevels[3];
			TimeLeft = MaxTime;
			BarMaxSize = Bar.rect.width;

			
			

			// Anchoring both corners to the left middle lets sizeDelta act as the bar's width
			// growing from the left edge.
			Bar.anchorMax = Bar.anchorMin = new Vector2(0, 0.5f);

			for (int i = 0; i < Stars.Count; i++)
			{
				Stars[i].localPosition = new Vector2(BarMaxSize * StarLevels[i] / MaxTime, 0);
			}

			Update();
		}

		public float[] GetStarsProgres()
		{
			float[] values = new float[4];
			float prev = 0;
			for (int i = 0; i < StarLevels.Length; i++)
			{
				// With 800 s left and levels 0/700/900/1100 the values are 1, 1, 0.5 and 0.
				values[i] = Mathf.Clamp01((TimeLeft - prev) / (StarLevels[i] - prev));
				prev = StarLevels[i];
			}
			return values;
		}

		void Update ()
		{
			TimeLeft -= Time.deltaTime;

			Bar.sizeDelta = new Vector2(BarMaxSize *  Mathf.Clamp01 (TimeLeft / MaxTime), Bar.sizeDelta.y);

			for (int i = 0; i < Stars.Count; i++)
			{
				if (TimeLeft < StarLevels[i])
				{
					Stars[i].sizeDelta = new Vector2(0, 400);
				}
			}
		}

		public int GetScore()
		{
			// The cast truncates toward zero.
			return (int) TimeLeft;
		}
	}
}
