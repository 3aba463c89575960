/// <summary>
/// Empties both animated sprites on each decrease, then runs the base decrease.
/// </summary>
public class CleanImageFlagUseCounter : Interactable.FlagUseCounter
{
    public override void Decreas()
    {
        AnimatedSpriteRenderer.sprite = null;
        SecondAnimatedSpriteRenderer.sprite = null;
        base.Decreas();
    }
}
