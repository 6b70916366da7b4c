// Stand-in for the maker's STVisual library, which no registry serves: only what STBuild calls.
using System.Text;

namespace STVisual.DefReader;

/// <summary>
/// Writes nodes in the text format that DefValueParser reads: a child as its name, '{', its body
/// indented by two spaces and '}', each on a line of its own.
/// </summary>
public class DefValueWriter {
	/// <summary>
	/// Leaves out the children that are left with no values and no children.
	/// </summary>
	public bool trim;
	private readonly StringBuilder text = new StringBuilder();

	/// <summary>
	/// Writes the node's values and children, not its own name.
	/// </summary>
	public void Write(DefValueArray definition) => Write(definition, "");
	public void Save(string path) => File.WriteAllText(path, text.ToString());

	private void Write(DefValueArray definition, string indent) {
		for (int i = 0; i < definition.Values.Count; i++) {
			text.Append(indent).Append(definition.Values[i].name).Append('=').Append(definition.Values[i].value).AppendLine(";");
		}
		for (int i = 0; i < definition.Children.Count; i++) {
			DefValueArray child = definition.Children[i];
			if (trim && IsEmpty(child))
				continue;
			text.Append(indent).AppendLine(child.Name);
			text.Append(indent).AppendLine("{");
			Write(child, indent + "  ");
			text.Append(indent).AppendLine("}");
		}
	}
	private static bool IsEmpty(DefValueArray definition) {
		for (int i = 0; i < definition.Children.Count; i++) {
			if (!IsEmpty(definition.Children[i]))
				return false;
		}
		return definition.Values.Count == 0;
	}
}
