/*
 * Closes the generic dictionary over string keys and int values as one named type, the one a
 * profile's properties use.
 */
namespace game
{
    [System.Serializable]
    public class XmlSerializableDictionaryStringInt : XmlSerializableDictionary<string, int>
    {
    }
}
