using UnityEngine;

/// <summary>
/// Вкладкой в инспекторе назначаем два обьекта реплик
/// после этого переключение между репликами играет роль костыля
/// </summary>
public class ActiveReplicaController : MonoBehaviour
{
    public Replica LeftReplica;
    public Replica RightReplica;

    /// <summary>
    /// Активная сторона
    /// </summary>
    private Replica activeReplica;
    /// <summary>
    /// Неактивная сторона
    /// </summary>
    private Replica inactiveReplica
    {
        get
        {
            // Anything other than LeftReplica being active, including null before SetFirstSide,
            // yields LeftReplica.
            if(activeReplica == LeftReplica)
            {
                return RightReplica;
            } else
            {
                return LeftReplica;
            }
        }
    }

    void Start()
    {
        // Overwrites the inspector references, so the children must be named exactly LeftReplica
        // and RightReplica.
        LeftReplica = transform.Find("LeftReplica").gameObject.GetComponent<Replica>();
        RightReplica = transform.Find("RightReplica").gameObject.GetComponent<Replica>();
    }

    /// <summary>
    /// С какой стороны будет написан первый текст
    /// </summary>
    /// <param name="left">true - если с левой</param>
    public void SetFirstSide(bool left)
    {
        LeftReplica.Deactivate();
        RightReplica.Deactivate();
        // Stores the opposite side so that the first SetReplica with a differing speaker flips to
        // inactiveReplica and lands on the requested side.
        activeReplica = left ? RightReplica : LeftReplica;
    }

    /// <summary>
    /// Установить реплику
    /// При этом можно проверить одинаковый ли спикер установлен
    /// если спикер изменится, то скелетая анимация переключится за нами
    /// и текущая реплика выключиться
    /// </summary>
    /// <param name="text">Текст</param>
    /// <param name="name">Имя</param>
    /// <param name="speaker">Прайфаб, который содержит мекпнимную модельку</param>
    public void SetReplica(string text, string name, Speaker speaker)
    {
        // Same skeleton data keeps the current side; a different one hides it and flips to the
        // other side.
        if (!speaker.CompareWith(activeReplica.GetActiveMecanim()))
        { // не равны 
            activeReplica.Deactivate();
            activeReplica = inactiveReplica;
        }
        activeReplica.SetReplica(text, name, speaker);
    }

    /// <summary>
    /// Установить реплику в неактивную сторону
    /// </summary>
    /// <param name="name">Имя</param>
    /// <param name="speaker">Прайфаб, который содержит мекпнимную модельку</param>
    public void SetInactiveSpreaker(string name, Speaker speaker)
    {
        // Null text shows as empty, so this only places the model and name on the waiting side,
        // which becomes visible.
        inactiveReplica.SetReplica(null, name, speaker);
    }
}
