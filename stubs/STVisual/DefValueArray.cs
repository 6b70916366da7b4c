// Stand-in for the maker's STVisual library, which no registry serves: only what STBuild calls.
using STVisual.IO;
using STVisual.Utility;

namespace STVisual.DefReader;

public struct DefValue {
	public string name;
	public string value;
}

/// <summary>
/// One node of a definition file: its values and child nodes, in file order.
/// </summary>
public class DefValueArray {
	public string File { get; }
	public int Line { get; }
	public string Name { get; }
	public GrowArray<DefValueArray> Children { get; } = new GrowArray<DefValueArray>(4);
	public GrowArray<DefValue> Values { get; } = new GrowArray<DefValue>(4);

	public DefValueArray() : this("", 0, "") {
	}
	public DefValueArray(string file, int line, string name) {
		File = file;
		Line = line;
		Name = name;
	}
	public string GetString(string name, string default_value) {
		int index = IndexOfValue(name);
		return index < 0 ? default_value : Values[index].value;
	}
	public DefValueArray GetChild(string name) {
		int index = IndexOfChild(name);
		return index < 0 ? null : Children[index];
	}
	/// <summary>
	/// The value split at ',', each item trimmed.
	/// </summary>
	public string[] GetArray(string name, string[] default_value) {
		string value = GetString(name, null);
		return value == null ? default_value : value.Split(',', StringSplitOptions.TrimEntries);
	}
	public string[] GetChildNameArray() {
		string[] names = new string[Children.Count];
		for (int i = 0; i < names.Length; i++) {
			names[i] = Children[i].Name;
		}
		return names;
	}
	/// <summary>
	/// Adds the child, or where one of its name is there, puts it in that one's place when replace
	/// is true.
	/// </summary>
	public void AddOrReplaceChild(DefValueArray child, bool replace) {
		int index = IndexOfChild(child.Name);
		if (index < 0) {
			Children.Add(child);
		}
		else if (replace) {
			Children[index] = child;
		}
	}
	public void AddOrReplaceValue(DefValue value, bool replace) {
		int index = IndexOfValue(value.name);
		if (index < 0) {
			Values.Add(value);
		}
		else if (replace) {
			Values[index] = value;
		}
	}
	/// <summary>
	/// Writes the name, the value count with each name and value, then the child count with each
	/// child the same way.
	/// </summary>
	public void GetData(SavingStream stream) {
		stream.Write(Name);
		stream.Write(Values.Count);
		for (int i = 0; i < Values.Count; i++) {
			stream.Write(Values[i].name);
			stream.Write(Values[i].value);
		}
		stream.Write(Children.Count);
		for (int i = 0; i < Children.Count; i++) {
			Children[i].GetData(stream);
		}
	}
	private int IndexOfValue(string name) {
		for (int i = 0; i < Values.Count; i++) {
			if (Values[i].name == name)
				return i;
		}
		return -1;
	}
	private int IndexOfChild(string name) {
		for (int i = 0; i < Children.Count; i++) {
			if (Children[i].Name == name)
				return i;
		}
		return -1;
	}
}
