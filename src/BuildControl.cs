/*
 * Copies a source tree into an output directory, keeping each file's path relative to the
 * definition file's folder. The constructor parses the definition file once, resolves src and
 * files_src against that folder, and reads the extension, specific and definition rules. Run
 * either copies the files under src that pass the extension rules, or, when a Definitions section
 * exists, lets each DefinitionRule handle its own file. After that it copies the specific paths.
 * DefinitionRule calls back into CopyFile and FileExtensionValid, so both classes copy files
 * through the same path mapping and filter.
 */
using STVisual.DefReader;
using STVisual.Utility;

namespace STBuild;

public class BuildControl {
	internal readonly string path;
	internal readonly string working_dir;
	internal readonly string src;
	internal readonly string files_src;

	private string[] constants;
	private ExtensionRule[] extensions;
	private string[] specific;
	private DefinitionRule[] definitions;

	public BuildControl(string definition, string path) {
		// The output path is made to end in exactly one separator, so "out" and "out/" both become
		// "out/", matching the separator-ended working_dir that CopyFile swaps for it.
		this.path = Path.TrimEndingDirectorySeparator(path) + Path.DirectorySeparatorChar;
		DefValueArray definition_array = DefValueParser.Get(definition, true, null, null);
		working_dir = Path.GetDirectoryName(definition_array.File) + Path.DirectorySeparatorChar;
		src = working_dir + definition_array.GetString("src", "");
		files_src = working_dir + definition_array.GetString("files_src", "");

		constants = definition_array.GetArray("constants", new string[0]);
		ReadExtensions(definition_array.GetChild("Extensions"));
		ReadSpecific(definition_array.GetChild("Specific"));
		ReadDefinitions(definition_array.GetChild("Definitions"));
	}
	public static void Run(string definition, string path) {
		new BuildControl(definition, path).Run();
	}

	public void Run() {
		// This stays null only when the Definitions section is absent; an empty section gives a
		// zero-length array, and then nothing under src is copied.
		if (definitions == null) {
			Run(src);
		}
		else {
			for (int i = 0; i < definitions.Length; i++)
				definitions[i].Run(this, constants);
		}
		foreach (string special in specific) {
			if (File.Exists(special)) {
				CopyFile(special);
			}
			else if(Directory.Exists(special)) {
				Run(special, false);
			}
		}
	}
	/// <summary>
	/// with_rules applies only to this folder's own files; the recursive call uses the default, so
	/// subfolders of a specific directory are still filtered by extension.
	/// </summary>
	private void Run(string path, bool with_rules = true) {
		string[] files = Directory.GetFiles(path);
		for (int i = 0; i < files.Length; i++) {
			if (!with_rules || FileExtensionValid(files[i]))
				CopyFile(files[i]);
		}
		string[] directories = Directory.GetDirectories(path);
		for (int i = 0; i < directories.Length; i++) {
			Run(directories[i]);
		}
	}
	internal void CopyFile(string path) {
		// Every occurrence of working_dir is swapped, e.g. working_dir "C:/mod/", output
		// "D:/out/": "C:/mod/src/a.png" becomes "D:/out/src/a.png".
		string new_path = path.Replace(working_dir, this.path);
		DateTime time = File.GetLastWriteTime(new_path);
		DateTime new_time = File.GetLastWriteTime(path);
		// An existing target with the same last-write time counts as unchanged and is not copied
		// again.
		if (File.Exists(new_path) && time == new_time) {
			return;
		}
		Directory.CreateDirectory(Path.GetDirectoryName(new_path));
		File.Copy(path, new_path, true);
		Console.WriteLine("Copied: " + path);
	}
	internal bool FileExtensionValid(string path) {
		// With no Extensions section the array is empty, so every rule-filtered file is rejected.
		for (int i = 0; i < extensions.Length; i++) {
			if (extensions[i].Valid(path))
				return true;
		}
		return false;
	}
	private void ReadSpecific(DefValueArray definition) {
		if (definition == null) {
			specific = new string[0];
			return;
		}
		GrowArray<string> list = new GrowArray<string>(definition.Children.Count);
		for (int i = 0; i < definition.Children.Count; i++) {
			string path = working_dir + definition.Children[i].Name;
			// Specific entries are resolved against working_dir, and names that exist as neither
			// file nor folder are dropped here.
			if(File.Exists(path) || Directory.Exists(path)) {
				list.Add(path);
			}
		}
		specific = list.ToArray();
	}
	private void ReadExtensions(DefValueArray definition) {
		if (definition == null) {
			extensions = new ExtensionRule[0];
			return;
		}
		extensions = new ExtensionRule[definition.Children.Count];
		for (int i = 0; i < definition.Children.Count; i++) {
			extensions[i] = new ExtensionRule(definition.Children[i]);
		}
	}
	private void ReadDefinitions(DefValueArray definition) {
		if (definition == null) {
			return;
		}
		definitions = new DefinitionRule[definition.Children.Count];
		for (int i = 0; i < definitions.Length; i++) {
			definitions[i] = new DefinitionRule(definition.Children[i]);
		}
	}
}
