/*
 * Pairs a flier type with an integer cost value.
 */
namespace FlyAngry
{
    public class StarUnlockFlierInfo
    {
        public FlierType FlierType;
        public int Cost;
    }
}
