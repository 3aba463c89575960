using Spine.Unity;
using UnityEngine;

/// <summary>
/// Размещение: Resource/Speakers
/// Спикер (персонаж диалога)
/// Содержит два поля:
/// skeleton - прайфаб, который содержит мекминой компонент
/// _name - имя анимации, которую играет мекминой компонент
/// Рекомендуется размещать поле анимации внутри скалетона
/// как прадительного объекту и также их сохранить в дир Resource/Speakers
/// Когда вычисляется отображаемый спикер - имя спикера игнорируется
/// </summary>
[CreateAssetMenu(fileName = "Speaker", menuName = "Speaker")]
public class Speaker : ScriptableObject
{
    /// <summary>
    /// Прайфаб мекминной модели
    /// </summary>
    public SkeletonMecanim skeleton;

    private string _name;

    /// <summary>
    /// Возравщает обьект
    /// </summary>
    public GameObject GetPrefab()
    {
        return skeleton.gameObject;
    }
    /// <summary>
    /// Возвращает имя спикера
    /// </summary>
    public string GetName()
    {
        // The asset name is Name_Trigger: Cook_Wave gives Cook, and a name without an underscore
        // is returned whole.
        return name.Split('_')[0];
    }
    /// <summary>
    /// Возвращает тригер анимации
    /// </summary>
    public string GetTrigger()
    {
        // Needs an underscore: Cook_Wave gives Wave, while Cook throws IndexOutOfRangeException.
        return name.Split('_')[1];
    }

    /// <summary>
    /// Проверка на одинаковых спикеров
    /// </summary>
    public bool CompareWith(Speaker otherSpeaker)
    {
        return CompareWith(otherSpeaker.skeleton);
    }

    /// <summary>
    /// Проверка с мекпнимным компонентом
    /// </summary>
    /// <param name="otherMecanim">мекпнимный компонент</param>
    public bool CompareWith(SkeletonMecanim otherMecanim)
    {
        // Equal skeleton data means the same speaker; names and triggers are ignored, and two null
        // data assets also match.
        return skeleton.skeletonDataAsset == otherMecanim.skeletonDataAsset;
    }

}
