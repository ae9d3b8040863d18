namespace PeldaNor
{
    /// <summary>
    /// A picker whose cells report a tap with their data index.
    /// </summary>
    public interface ICellSelect
    {
        void SelectCell(int dataIndex);
    }

    /// <summary>
    /// Receives the number a NumberScrollPicker settles on.
    /// </summary>
    public delegate void NumberCallback(int number);
}
