namespace StoryPlayer.EnhancedUI.EnhancedScroller
{
	/// <summary>
	/// Growable list that exposes its backing array; slots past Count hold default values.
	/// </summary>
	public class SmallList<T>
	{
		public T[] data = new T[0];
		public int Count = 0;

		public T this[int i]
		{
			get { return data[i]; }
			set { data[i] = value; }
		}

		public void Add(T item)
		{
			if (data.Length == Count)
			{
				System.Array.Resize(ref data, data.Length == 0 ? 64 : data.Length * 2);
			}
			data[Count] = item;
			Count++;
		}

		public void Clear()
		{
			System.Array.Clear(data, 0, data.Length);
			Count = 0;
		}
	}
}
