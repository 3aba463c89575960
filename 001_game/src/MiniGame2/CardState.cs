/*
 * Card states for MiniGame2: a card is selected or not.
 */
namespace MiniGame2
{
    public enum CardState
    {
        Select,
        No
    }
}
