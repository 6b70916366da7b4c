/*
 * Writes the parts of file_new that are new or changed compared with file_old. Children are
 * matched by name at each level. A child missing from the old file is copied whole. A matched
 * child becomes an empty node that holds only the values whose text differs, plus the recursive
 * result for its own children. Anything found only in the old file is left out.
 */
using STVisual.DefReader;

namespace STBuild;

public static class Comparer {
	public static void Compare(string file_new, string file_old, string output) {
		DefValueArray definition_new = DefValueParser.Get(file_new, false, null, null);
		DefValueArray definition_old = DefValueParser.Get(file_old, false, null, null);
		DefValueArray result = new DefValueArray();
		CompareChildren(definition_new, definition_old, result);
		Save(result, output);
	}

	private static void CompareChildren(DefValueArray def_new, DefValueArray def_old, DefValueArray def_res) {
		for (int i = 0; i < def_new.Children.Count; i++) {
			DefValueArray child = def_old.GetChild(def_new.Children[i].Name);
			if (child == null) {
				def_res.Children.Add(def_new.Children[i]);
			}
			else {
				// This node is added even when nothing inside it differs, and Children.Last then
				// refers to it for the two calls below.
				def_res.Children.Add(new DefValueArray("", 0, def_new.Children[i].Name));
				CompareValues(def_new.Children[i], child, def_res.Children.Last);
				CompareChildren(def_new.Children[i], child, def_res.Children.Last);
			}
		}
	}
	private static void CompareValues(DefValueArray def_new, DefValueArray def_old, DefValueArray def_res) {
		for (int i = 0; i < def_new.Values.Count; i++) {
			// A value missing from the old node is compared against "", so a new empty value
			// counts as unchanged.
			if (def_new.Values[i].value != def_old.GetString(def_new.Values[i].name, "")) {
				def_res.Values.Add(def_new.Values[i]);
			}
		}
	}
	private static void Save(DefValueArray definition, string path) {
		DefValueWriter writer = new DefValueWriter() { trim = true };
		writer.Write(definition);
		writer.Save(path);
	}
}
