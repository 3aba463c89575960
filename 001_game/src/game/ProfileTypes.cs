namespace game
{
    /// <summary>
    /// In the order of PlayerControl's mode toggles; the name is part of the saved property keys.
    /// </summary>
    public enum DIFFICULTY_NAMES
    {
        NORMAL,
        MEDIUM,
        HARD
    }

    /// <summary>
    /// OK, SUCCESS and READ_SUCCESS are one result under the names that its callers use.
    /// </summary>
    public enum READ_PROFILE_RESULT
    {
        OK,
        SUCCESS = OK,
        READ_SUCCESS = OK,
        FILE_NOT_FOUND,
        HASH_DOES_NOT_MATCH
    }
}
