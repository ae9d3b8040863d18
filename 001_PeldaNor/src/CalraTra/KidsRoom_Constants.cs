/*
 * Shared constants for the room: the starting area, the per-child save file name whose {0} the
 * store fills with the child ID, and the analytics category and action strings.
 */
namespace CalraTra
{
    public class KidsRoom_Constants
    {
        public const KidsRoom_Area StartingArea = KidsRoom_Area.MagicPaint;

        public const string PersistentDataFileName = "PersistentData{0}.json";
        public const string ContentCategory = "PlayRoom";
        public const string Action_ClickedItem = "Clicked Item";
    }
}
