/// <summary>
/// Pointer phases of a paint stroke. PointerDragged is Drag under the name the stores record,
/// so the steps the painters send are the steps the stores keep.
/// </summary>
public enum PaintEvent
{
    None,
    PointerDown,
    Drag,
    PointerUp,
    PointerClick,

    PointerDragged = Drag,
}
