/*
 * Shows a floating income label that pops up at a given position, rises one unit and destroys
 * itself. A static dictionary of next-free times, keyed by position, staggers labels that share a
 * position by half a second.
 */
using game;
using drateNex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace game
{
	public class IncomeText : MonoBehaviour
	{
		static Dictionary<Vector2, float> LastTimes = new Dictionary<Vector2, float>(10);

		[SerializeField]
		AudioClip putResourses;

		public IEnumerator Show(string leftText, string mainText, bool isHart, Vector2 pos)
		{
			// The label is parked far off-screen until its wait is over.
			transform.localPosition = Vector3.up * 10000;
			
			if (pos.x < -50)
			{
				Destroy(gameObject);
				yield break;
			}


			float LastTime = 0;
			if (LastTimes.ContainsKey(pos))
			{
				LastTime = LastTimes[pos];
			}
			else
			{
				LastTimes[pos] = 0;
			}

			// At t=10 a first label sets the slot to 10.5; a second one at t=10.2 waits 0.3 s and
			// pushes the slot to 11.0.
			float timeToWait = LastTime - Time.time;

			if (timeToWait > 0)
			{
				LastTimes[pos] += 0.5f;
				yield return new WaitForSeconds(timeToWait);
			}
			else
			{
				LastTimes[pos] = Time.time + 0.5f;
			}
			gameObject.SetActive(true);
			Text[] texts = GetComponentsInChildren<Text>();
			texts[0].text = mainText;
			texts[1].text = leftText;

			GetComponentInChildren<Image>().enabled = isHart;
			
			Vector3 startPos = pos;
			transform.localPosition = Vector3.zero;
			startPos.z = transform.position.z;
			transform.position = startPos;

			float _scale = 0f;
			// Scale grows 3 per second, so the pop takes about a third of a second; the rise then
			// takes about one second.
			while (_scale <= 1)
			{
				transform.localScale = new Vector3(_scale, _scale, 1);
				yield return null;
				_scale += 3 * Time.deltaTime;
			}

			Vector3 endPosition = startPos + new Vector3(0, 1);

			_scale = 0f;
			while (_scale <= 1)
			{
				transform.position = Vector3.Lerp(startPos, endPosition, _scale);
				yield return null;
				_scale += Time.deltaTime;
			}

			Destroy(gameObject);
		}
	}
}
