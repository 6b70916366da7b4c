/*
 * Accepts a path whose extension equals the rule name exactly, dot included. It rejects the path
 * when a sibling file with the same base and any exception suffix exists. For example, rule ".png"
 * with exception ".rsu" rejects "a.png" when "a.rsu" exists.
 */
using STVisual.DefReader;

namespace STBuild;

internal struct ExtensionRule {
	public string Extension { get; private set; }
	private string[] exceptions;

	public ExtensionRule(DefValueArray definition) {
		Extension = definition.Name;
		DefValueArray exceptions = definition.GetChild("Exceptions");
		if (exceptions != null) {
			this.exceptions = exceptions.GetChildNameArray();
		}
		else {
			this.exceptions = null;
		}
	}
	public bool Valid(string path) {
		if (Path.GetExtension(path) != Extension) {
			return false;
		}
		if (exceptions != null) {
			string start = path.Replace(Extension, "");
			for (int i = 0; i < exceptions.Length; i++) {
				if (File.Exists(start + exceptions[i])) {
					return false;
				}
			}
		}
		return true;
	}
}
