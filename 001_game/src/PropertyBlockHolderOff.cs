/// <summary>
/// Its renderer scan is empty, so it gathers no renderers or child holders and sets no properties.
/// </summary>
public class PropertyBlockHolderOff : PropertyBlockHolder
{
    protected override void UpdateRenderers()
    {

    }
}
