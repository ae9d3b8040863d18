/*
 * Mutable holder that pairs a drawing name with the progress reached on it.
 */
namespace PeldaNor
{
    public class ChildReachedDrawingProgress
    {
        public string DrawingName;
        public DrawingProgress ProgressReached;
    }
}
