/*
 * Animates a money bar with three star thresholds. AddMoney only raises a target count. Each
 * FixedUpdate moves the shown count toward it by at most four, resizes the bar, updates the label
 * and collapses reached stars. Bar width is piecewise, so the thresholds always land at widths 90,
 * 135 and 180. Awake shifts the thresholds for difficulty, derives marker fractions and spreads
 * overlapping star markers apart, then draws once.
 */
using System.Collections.Generic;
using game;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
	public class MoneyBar : MonoBehaviour
	{
		private int MaxMoney;
		private const int ShowMoneyStep = 4;

		[SerializeField]
		private float EasyOffset = -150, HardOffset = 80;

		[SerializeField]
		private float[] StarLevels = new float[] { 700, 900, 1100 };
		private float BarMaxSize;

		int ShowMoneyCount = -1, MoneyCount;

		[SerializeField]
		private List<RectTransform> Stars = new List<RectTransform>();

		[SerializeField]
		private RectTransform Bar;

		private float[] moneyProgreses = new float[4];

		public void CopySettingsFrom(MoneyBar source)
		{
			EasyOffset = source.EasyOffset;
			HardOffset = source.HardOffset;
			// Arrays are reference types, so this shares the source's threshold array rather than
			// copying it.
			StarLevels = source.StarLevels;
		}

		private void Awake()
		{
			AplyDifficultyOffset();

			// The scale ends 10% past the third threshold, e.g. 1100 gives 1210.
			MaxMoney = (int)(StarLevels[2] * 1.1f);

			BarMaxSize = Bar.sizeDelta.x;

			moneyProgreses[0] = 0;
			for (int i = 0; i < Stars.Count; i++)
			{
				moneyProgreses[i] = (Stars[i].anchoredPosition.x + 80) / MaxMoney;
			}
			
			ResolvThreeStarColision(Stars[0], Stars[1], Stars[2]);

			// ShowMoneyCount starts at -1, below the count of 0, so this first call draws the bar
			// and label at 0.
			FixedUpdate();
		}

		public int[] GetStarsProgres ()
		{
			int max = 100;


			int[] values = new int[4];
			int prev = 0;
			for (int i = 0; i < StarLevels.Length; i++)
			{
				// Each entry is the integer percentage of its own band; with 800 money and levels
				// 700/900/1100 this gives 100, 50 and 0, and the fourth slot stays 0.
				var percent = (MoneyCount - prev) * max / (Mathf.FloorToInt(StarLevels[i]) - prev);
				values[i] = Mathf.Clamp(percent, 0, max);
				prev = Mathf.FloorToInt(StarLevels[i]);
			}
			return values;
		}

		private void FixedUpdate()
		{
			if(ShowMoneyCount >= MoneyCount)
				return;

			ShowMoneyCount = Mathf.Min(MoneyCount, ShowMoneyCount + ShowMoneyStep);

			float normalized;
			// With levels 700/900/1100, a shown count of 800 maps to 112.5; past the third level
			// the bar grows toward its full size over the next 1000.
			if (ShowMoneyCount < StarLevels[0])
				normalized = 90 * ShowMoneyCount / StarLevels[0];
			else if (ShowMoneyCount < StarLevels[1])
				normalized = Mathf.Lerp(90, 135, Mathf.InverseLerp(StarLevels[0], StarLevels[1], ShowMoneyCount));
			else if (ShowMoneyCount < StarLevels[2])
				normalized = Mathf.Lerp(135, 180, Mathf.InverseLerp(StarLevels[1], StarLevels[2], ShowMoneyCount));
			else
				normalized = Mathf.Lerp(180, BarMaxSize, (ShowMoneyCount - StarLevels[2]) / 1000);

			Bar.sizeDelta = new Vector2(normalized, Bar.sizeDelta.y);

			GetComponentInChildren<Text>().text = ShowMoneyCount.ToString();

			for (int i = 0; i < Stars.Count; i++)
			{
				if(ShowMoneyCount >= StarLevels[i])
				{
					// A reached star gets zero width.
					Stars[i].sizeDelta = new Vector2(0, 800);
				}
			}
		}

		public void AddMoney(int add)
		{
			MoneyCount += add;
		}

		/// <summary>
		/// Overlap is the marker width minus the gap, split in half: coef 0 moves each marker half
		/// apart, 1 moves only the second by the full overlap, -1 moves only the first back. Width
		/// 100 and gap 60 with coef 0 shift them by -20 and +20.
		/// </summary>
		private void ResolvTwoStarColision(RectTransform RTB0, RectTransform RTB1, float coef)
		{
			float delta = RTB1.anchoredPosition.x - RTB0.anchoredPosition.x;

			if (delta >= RTB0.sizeDelta.x)
				return;

			var posMove = new Vector2( (RTB0.sizeDelta.x - delta) / 2, 0);

			RTB0.anchoredPosition += posMove * (coef - 1);
			RTB1.anchoredPosition += posMove * (coef + 1);
		}

		/// <summary>
		/// When one gap exceeds 1.5 widths only the other pair is separated evenly; otherwise
		/// markers are pushed outward away from the wider gap, and when both gaps are within one
		/// width the first moves left and the third right.
		/// </summary>
		private void ResolvThreeStarColision(RectTransform RTB0, RectTransform RTB1, RectTransform RTB2)
		{
			float Star_width = RTB0.sizeDelta.x;

			float delta01 = RTB1.anchoredPosition.x - RTB0.anchoredPosition.x;
			float delta12 = RTB2.anchoredPosition.x - RTB1.anchoredPosition.x;

			if (delta01 > Star_width * 1.5f)
			{
				ResolvTwoStarColision(RTB1, RTB2, 0);
				return;
			}
			if (delta12 > Star_width * 1.5f)
			{
				ResolvTwoStarColision(RTB0, RTB1, 0);
				return;
			}
			if (delta01 > Star_width)
			{
				ResolvTwoStarColision(RTB1, RTB2, 0);
				ResolvTwoStarColision(RTB0, RTB1,  1);
				ResolvTwoStarColision(RTB1, RTB2,  1);
				return;
			}
			if (delta12 > Star_width)
			{
				ResolvTwoStarColision(RTB0, RTB1, 0);
				ResolvTwoStarColision(RTB1, RTB2, - 1);
				ResolvTwoStarColision(RTB0, RTB1, - 1);
				return;
			}

			ResolvTwoStarColision(RTB0, RTB1, - 1);
			ResolvTwoStarColision(RTB1, RTB2, 1);
		}
		
		internal int GetMoneyCount()
		{
			return MoneyCount;
		}

		/// <summary>
		/// Hard adds HardOffset to every threshold, any other non-normal difficulty adds
		/// EasyOffset.
		/// </summary>
		private void AplyDifficultyOffset()
		{
			DIFFICULTY_NAMES current = ProfileManager.CurrentProfileDifficulty;
			if (current == DIFFICULTY_NAMES.NORMAL)
				return;

			for (int i = 0; i < StarLevels.Length; i++)
			{
				StarLevels[i] += current == DIFFICULTY_NAMES.HARD ? HardOffset : EasyOffset;
			}
			
		}
	}
}
