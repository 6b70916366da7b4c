/*
 * Handles one Definitions entry: a definition file under src, with an optional list of top-level
 * children to keep. Run parses the file with the build constants and filters its children if a
 * list is given. It then copies every asset that any node names, checking all descendants, through
 * BuildControl's filter and path mapping. Finally it writes the parsed tree, as serialized by
 * GetData, to the mirrored path with 'p' appended.
 */
using STVisual.DefReader;
using STVisual.IO;

namespace STBuild;

internal struct DefinitionRule {
	private string path;
	private string[] children;

	public DefinitionRule(DefValueArray definition) {
		path = definition.Name;
		// When the entry has no children, children stays null and Run keeps the whole parsed file.
		if (definition.Children.Count > 0) {
			children = definition.GetChildNameArray();
		}
		else {
			children = null;
		}
	}

	public void Run(BuildControl control, string[] constants) {
		string path = control.src + this.path;
		DefValueArray definition = DefValueParser.Get(path, true, null, constants);
		// Mapped like CopyFile, then 'p' is appended to the name, e.g. "items.txt" becomes
		// "items.txtp".
		path = path.Replace(control.working_dir, control.path) + 'p';

		if (children == null) {
			GetFiles(definition, control);
			SaveDefinition(definition, path);
			return;
		}
		// Only the listed children are kept, in list order; a name that matches nothing is left out.
		DefValueArray modified = new DefValueArray(definition.File, definition.Line, definition.Name);
		for (int i = 0; i < children.Length; i++) {
			DefValueArray child = GetChild(definition, children[i]);
			if (child != null) {
				modified.Children.Add(child);
			}
		}
		GetFiles(modified, control);
		SaveDefinition(modified, path);
	}

	private DefValueArray GetChild(DefValueArray definition, string name) {
		for (int i = 0; i < definition.Children.Count; i++) {
			// A child matches either by its own name or, for a node named "Definition", by its
			// "name" value.
			if(definition.Children[i].Name == name || (definition.Children[i].Name == "Definition" && definition.Children[i].GetString("name", "") == name)) {
				return definition.Children[i];
			}
		}
		return null;
	}
	private void GetFiles(DefValueArray definition, BuildControl control) {
		TrySaveFilename(definition, "filename", control);
		TrySaveFilename(definition, "icon", control);
		TrySaveFilename(definition, "icon_off", control);
		TrySaveFilenames(definition, "filenames", control);
		TrySaveStsi(definition, "stsi", control);
		TrySaveStsi(definition, "stsi_low", control);
		TrySaveStsi(definition, "stsi_medium", control);
		for (int i = 0; i < definition.Children.Count; i++) {
			GetFiles(definition.Children[i], control);
		}
	}
	private void TrySaveFilename(DefValueArray definition, string name, BuildControl control) {
		// When the key is absent this is the bare files_src folder, which File.Exists rejects, so
		// nothing is copied.
		string file = control.files_src + definition.GetString(name, "");
		TrySaveFile(file, control);
		// The .rsu companion is found by text replacement; if the name has no ".png", the same
		// file is tried again and CopyFile skips it by its unchanged time.
		TrySaveFile(file.Replace(".png", ".rsu"), control);
	}
	private void TrySaveFilenames(DefValueArray definition, string name, BuildControl control) {
		string[] files = definition.GetArray(name, null);
		if (files == null) {
			return;
		}
		for (int i = 0; i < files.Length; i++) {
			string file = control.files_src + files[i].Trim();
			TrySaveFile(file, control);
			TrySaveFile(file.Replace(".png", ".rsu"), control);
		}
	}
	private void TrySaveStsi(DefValueArray definition, string name, BuildControl control) {
		string file = control.files_src + definition.GetString(name, "");
		TrySaveFile(file, control);
		// An stsi file brings up to four companions sharing its base name.
		TrySaveFile(file.Replace(".stsi", ".png"), control);
		TrySaveFile(file.Replace(".stsi", ".rsd"), control);
		TrySaveFile(file.Replace(".stsi", ".rsw"), control);
		TrySaveFile(file.Replace(".stsi", ".rsu"), control);
	}
	private void TrySaveFile(string file, BuildControl control) {
		// Referenced assets must also pass the extension rules, so an asset whose extension is not
		// listed is never copied.
		if (File.Exists(file) && control.FileExtensionValid(file)) {
			control.CopyFile(file);
		}
	}
	private void SaveDefinition(DefValueArray definition, string path) {
		SavingStream stream = new SavingStream(256);
		definition.GetData(stream);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (FileStream file = new FileStream(path, FileMode.Create)) {
			stream.Write(file);
		}
	}
}
