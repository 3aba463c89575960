/*
 * On activation it adds award progress, shows the heart text at this position, uses up one count
 * if a counter exists, and starts activating the first dependent object if present; it always
 * returns true.
 */
using game;

public class SeagullOutput : Interactable.HeartOutput
{
    public override bool Activate()
    {
        AwardController.Instance.AddProgress(_interactableObject.Name, 1);
        LevelController.Instance.ShowIncom(HeartText, "", false, transform.position);
        _useCounter?.Decreas();
        if(DependedObjects.Length != 0 && DependedObjects[0] != null)
            StartCoroutine(ActivateNextObject(DependedObjects[0],Count));
        return true;
    }
}
