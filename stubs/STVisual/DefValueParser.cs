// Stand-in for the maker's STVisual library, which no registry serves: only what STBuild calls.
namespace STVisual.DefReader;

/// <summary>
/// Reads the definition text format: "name=value;" values, "name { ... }" children, "name;"
/// children with no body, "//" comments outside values and "#if NAME" ... "#endif" blocks.
/// </summary>
public static class DefValueParser {
	/// <summary>
	/// With conditions true, an #if block is kept only when its name is one of the constants; with
	/// conditions false every block is kept. The root node holds the file's full path.
	/// </summary>
	public static DefValueArray Get(string file, bool conditions, DefValueArray parent, string[] constants) {
		file = Path.GetFullPath(file);
		string[] lines = File.ReadAllLines(file);
		// Lines left out are blanked, not removed, so that line numbers stay right.
		Stack<bool> kept = new Stack<bool>();
		for (int i = 0; i < lines.Length; i++) {
			string line = lines[i].Trim();
			if (line.StartsWith("#if ")) {
				kept.Push(!conditions || constants != null && constants.Contains(line.Substring(4).Trim()));
				lines[i] = "";
			}
			else if (line == "#endif") {
				kept.Pop();
				lines[i] = "";
			}
			else if (kept.Contains(false)) {
				lines[i] = "";
			}
		}
		return Parse(file, string.Join('\n', lines));
	}

	private static DefValueArray Parse(string file, string text) {
		DefValueArray node = new DefValueArray(file, 0, "");
		Stack<DefValueArray> open = new Stack<DefValueArray>();
		int pos = 0;
		int line = 1;
		while (Skip()) {
			if (text[pos] == '}') {
				if (open.Count == 0)
					throw Error(line, "'}' closes no '{'");
				node = open.Pop();
				pos++;
				continue;
			}
			int start = pos;
			while (pos < text.Length && "={;}\n".IndexOf(text[pos]) < 0 && !text.AsSpan(pos).StartsWith("//"))
				pos++;
			string name = text[start..pos].Trim();
			int name_line = line;
			char next = Skip() ? text[pos++] : '\0';
			if (name.Length == 0 || "={;".IndexOf(next) < 0)
				throw Error(name_line, $"'{name}' is not followed by '=', '{{' or ';'");
			if (next == '=') {
				int end = text.IndexOf(';', pos);
				if (end < 0)
					throw Error(name_line, $"the value of '{name}' has no ';'");
				string value = text[pos..end];
				line += value.Count(c => c == '\n');
				pos = end + 1;
				node.Values.Add(new DefValue() { name = name, value = value.Trim() });
				continue;
			}
			DefValueArray child = new DefValueArray(file, name_line, name);
			node.Children.Add(child);
			if (next == '{') {
				open.Push(node);
				node = child;
			}
		}
		if (open.Count > 0)
			throw Error(node.Line, $"'{node.Name}' has no closing '}}'");
		return node;

		// Moves past white space and comments; false at the end of the text.
		bool Skip() {
			while (pos < text.Length) {
				if (text[pos] == '\n')
					line++;
				else if (text.AsSpan(pos).StartsWith("//")) {
					int end = text.IndexOf('\n', pos);
					pos = (end < 0 ? text.Length : end) - 1;
				}
				else if (!char.IsWhiteSpace(text[pos]))
					return true;
				pos++;
			}
			return false;
		}
		Exception Error(int at, string message) => new FormatException($"{file}({at}): {message}");
	}
}
