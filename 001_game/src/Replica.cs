using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Spine.Unity;

/// <summary>
/// Ответвенность:
/// Хранение и смена активой мекминой модельки, которая показывается в диалоге
/// Изменение текста в диалоге
/// </summary>
public class Replica : MonoBehaviour
{
    /// <summary>
    /// Обьект в котором несебтвенно содержать реплику
    /// Обычно является родительским обьектом
    /// </summary>
    public GameObject root;
    /// <summary>
    /// Родительский массив обьектов мекминых моделеты диалогов
    /// </summary>
    public GameObject speakerPlace;

    public Text replicaText;

    public Text nameText;

    /// <summary>
    /// Активная мекним модель
    /// </summary>
    private SkeletonMecanim activeMecanim;

    /// <summary>
    /// Список спикеров, который существует в пределах объекта реплики
    /// Спикер создается, когда отображается спикер, копия которого не обноружена в списке
    /// </summary>
    private List<SkeletonMecanim> speakers = new List<SkeletonMecanim>();

    /// <summary>
    /// Реплика активна
    /// </summary>
    [HideInInspector]
    public bool isActive
    {
        get
        {
            return root.activeInHierarchy;
        }
    }


    void Awake()
    {
        // Placeholder so activeMecanim is never null before the first speaker; it is not in the
        // speakers list.
        activeMecanim = new GameObject().AddComponent<SkeletonMecanim>();
    }

    public SkeletonMecanim GetActiveMecanim()
    {
        return activeMecanim;
    }

    private void ActivateMecanim(Speaker speaker)
    {
        SetActiveMecanim(speaker);
        // The trigger comes from the part of the speaker asset name after the first underscore.
        activeMecanim.GetComponent<Animator>().SetTrigger(speaker.GetTrigger());
    }

    /// <summary>
    /// Ищет в массиве speakers да хоть одну копию данного спикера
    /// Если такого не обнаруживает, тогда создает новую копию
    /// Если копию обнаружили, тогда присваивает её в activeMecanim и включает её
    /// </summary>
    /// <param name="speaker"> Создатель нужной нам мекпнимной модельки </param>
    private void SetActiveMecanim(Speaker speaker)
    {
        // Matching is by skeleton data, so two Speaker assets with one skeleton share a single
        // instance and differ only by trigger.
        SkeletonMecanim findThisMecanim = speakers.Find((SkeletonMecanim s) => { return speaker.CompareWith(s); });
        // Already showing this model: no hide and show, and the trigger is then set on it as it
        // is.
        if(findThisMecanim == activeMecanim)
        {
            return;
        }

        activeMecanim.gameObject.SetActive(false);

        if(findThisMecanim == null)
        {
            // One instance per skeleton is created under speakerPlace and reused; none are
            // destroyed here.
            activeMecanim = Instantiate(speaker.skeleton, speakerPlace.transform);
            speakers.Add(activeMecanim);
        } else
        {
            activeMecanim = findThisMecanim;
        }
        activeMecanim.gameObject.SetActive(true);
        
    }

    /// <summary>
    /// Активировать реплику и установить в неё текст
    /// </summary>
    /// <param name="text">Текст</param>
    /// <param name="name">Имя спикера</param>
    /// <param name="speaker">Спейкер</param>
    public void SetReplica(string text, string name, Speaker speaker)
    {
        root.SetActive(true);
        ActivateMecanim(speaker);
        nameText.text = name;
        // Null text becomes empty so the previous line is cleared.
        replicaText.text = text ?? "";
    }
    /// <summary>
    /// Выключить реплику
    /// </summary>
    public void Deactivate()
    {
        root.SetActive(false);
    }
}
