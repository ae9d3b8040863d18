/*
 * Holds a top and a bottom surprise item with an integer delay.
 */
namespace PeldaNor
{
    public class SurpriseCellData
    {
        public int Delay { get; set; }

        public SurpriseItem Top { get; set; }
        public SurpriseItem Bottom { get; set; }
    }
}
