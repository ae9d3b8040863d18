/*
 * A serializable dictionary type from string keys to FlierType values, with no members of its own.
 */
namespace FlyAngry
{
    [System.Serializable]
    public class BirdQRCodeDictionary : SDictionary<string, FlierType>
    {
    }

}
