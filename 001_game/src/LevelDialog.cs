using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// Сценариё диалога.
/// По фану создается в корни Resource/LevelDialogs
/// Сами диалоги Level_[номер левела в игре]
/// </summary>
[CreateAssetMenu(fileName = "Level_", menuName = "LevelDialog")]
public class LevelDialog : ScriptableObject
{
    /// <summary>
    /// Тар диалога, в случае True, вое реплики тары нечетные будут с левой стороны, а четные с правой
    /// False - вое реплики тары нечетные будут с правой стороны, а четные с левой
    /// </summary>
    public bool dialogLeftFirst = true;
    /// <summary>
    /// Список напичканых моделей для диалогого.
    /// Первый изначально активный
    /// </summary>
    public List<Speaker> dialogSpeakers;

    public string dialogKey;

    /// <summary>
    /// Compares by skeleton data only; index must be within dialogSpeakers.
    /// </summary>
    public bool CompareSpeakers(int index, SkeletonMecanim speaker)
    {
        return dialogSpeakers[index].CompareWith(speaker);
    }
}
