/*
 * Card states for MiniGame: two resting, two in between, and Drop.
 */
namespace MiniGame
{
    public enum CardState
    {
        Open,
        Close,
        Opening,
        Closing,
        Drop
    }
}
