/*
 * On Start, creates one prefab instance under this transform for each achievement and fills it
 * from the profile.
 */
using UnityEngine;


namespace game
{
	public class AchivmentList : MonoBehaviour
	{
		[SerializeField]
		Achivment AwardPrefab;
		void Start()
		{
			InstantiateAwards();
		}

		void InstantiateAwards()
		{
		    var awards = AwardController.Instance.GetAllAchievments();
			foreach (var award in awards) 
			{
				var currAward = Instantiate(AwardPrefab, transform);
				currAward.ParentStart(award.Image);
				var collected = ProfileManager.GetProperty(award.Resource);
				// A completed achievement gets an empty result, which Achivment shows as unlocked.
				// Otherwise the localized "Collected" text gets a count such as "3/10".
				var tipResult = award.IsComplete(collected) ? "" 
													: TextReplaceController.GetTextWithParameter<string>("Collected", $"{collected}/{award.NeedCount}");
				currAward.SetFullTipText(award.Text, tipResult);
			}
		}

	}
}
