// Stand-in for the maker's STVisual library, which no registry serves: only what STBuild calls.
namespace STVisual.Utility;

/// <summary>
/// A list that grows as items are added.
/// </summary>
public class GrowArray<T> {
	private readonly List<T> items;

	public GrowArray(int capacity) {
		items = new List<T>(capacity);
	}
	public GrowArray(T[] items) {
		this.items = new List<T>(items);
	}
	public int Count => items.Count;
	public T this[int index] { get => items[index]; set => items[index] = value; }
	public T Last => items[items.Count - 1];
	public void Add(T item) => items.Add(item);
	/// <summary>
	/// Inserts the item at index, moving the items from there on up by one.
	/// </summary>
	public void Add(T item, int index) => items.Insert(index, item);
	public T[] ToArray() => items.ToArray();
}
