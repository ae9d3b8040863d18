using System.Collections.Generic;

/// <summary>
/// A stack which stores lists of items
/// </summary>
/// <typeparam name="T">The object type this multistack stores</typeparam>
public class MultiStack<T>
{
    /// <summary>
    /// The actual stack of arrays we use to store the items
    /// </summary>
    List<T[]> m_Stack;
    /// <summary>
    /// How long each array in the stack is
    /// </summary>
    public int FixedStackLength { get; private set; }
    /// <summary>
    /// How many lists we've pushed
    /// </summary>
    public int Count { get { return m_Stack.Count; } }

    /// <summary>
    /// Create a new multi stack
    /// </summary>
    /// <param name="stackLength">The fixed length of each array in the stack</param>
    public MultiStack(int stackLength = 2)
    {
        FixedStackLength = stackLength;
        // Lengths below 2, including zero and negative values, are raised to 2.
        if (FixedStackLength < 2)
            FixedStackLength = 2;
        m_Stack = new List<T[]>();
    }

    /// <summary>
    /// Create a new list and push it onto the top of the stack
    /// </summary>
    /// <returns>The index of the newly created list</returns>
    public int Push()
    {
        m_Stack.Add(new T[FixedStackLength]);
        // Inner arrays are never reused, so this index stays valid until that array is popped or
        // the stack is cleared.
        return m_Stack.Count - 1;
    }

    /// <summary>
    /// Remove the most recent list from the stack
    /// </summary>
    public void Pop()
    {
        // Popping an empty stack throws from RemoveAt.
        m_Stack.RemoveAt(m_Stack.Count - 1);
    }

    /// <summary>
    /// Remove all the lists from the stack
    /// </summary>
    public void Clear()
    {
        m_Stack.Clear();
    }

    /// <summary>
    /// Access a value in one of the lists in the stack. The stack index must be valid and the inner list index
    /// must be less than the stack length specified when creating this multi stack.
    /// </summary>
    /// <param name="stack">The index of the list in the stack</param>
    /// <param name="index">The index of the item in the list</param>
    /// <returns>The item being accessed</returns>
    /// <exception cref="System.IndexOutOfRangeException">Thrown when any index is out of bounds</exception>
    public T this[int stack, int index]
    {
        get
        {
            // Stack index must be within 0 to Count - 1.
            if (stack < 0 || stack >= m_Stack.Count || index < 0 || index > FixedStackLength)
                throw new System.IndexOutOfRangeException();
            return m_Stack[stack][index];
        }
        set
        {
            if (stack < 0 || stack >= m_Stack.Count || index < 0 || index > FixedStackLength)
                throw new System.IndexOutOfRangeException();
            m_Stack[stack][index] = value;
        }
    }
}
