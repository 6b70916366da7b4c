using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using STVisual.DefReader;
using STVisual.Utility;

namespace STBuild;

public static class SheetConverter {
	public static void ConvertToXLSX(string file, string result) {
		DefValueArray definition = DefValueParser.Get(file, true, null, null);
		XSSFWorkbook workbook = new XSSFWorkbook();
		for (int i = 0; i < definition.Children.Count; i++) {
			DefValueArray sheet = definition.Children[i];
			ISheet excel_sheet = workbook.CreateSheet(sheet.Name);
			for (int j = 0; j < sheet.Values.Count; j++) {
				IRow row = excel_sheet.CreateRow(j);
				row.CreateCell(0).SetCellValue(sheet.Values[j].name);
				row.CreateCell(1).SetCellValue(sheet.Values[j].value);
			}
			excel_sheet.AutoSizeColumn(0);
			excel_sheet.AutoSizeColumn(1);
		}
		using (Stream stream = new FileStream(result, FileMode.Create)) {
			workbook.Write(stream);
		}
	}
	/// <summary>
	/// Argument i reads sheet column i, so the first language after the xlsx path uses column 2;
	/// column 1 holds the source text.
	/// </summary>
	public static void ConvertFromXLSX(string[] args, string result) {
		XSSFWorkbook xlsx = new XSSFWorkbook(args[1]);
		string path = Path.GetDirectoryName(Path.GetFullPath(args[1])) + Path.DirectorySeparatorChar;
		for (int i = 2; i < args.Length; i++) {
			CreateFile(xlsx, i, path, args[i]);
		}
	}
	public static void AppendFromXLSX(string[] args) {
		XSSFWorkbook xlsx = new XSSFWorkbook(args[1]);
		string path = Path.GetDirectoryName(Path.GetFullPath(args[1])) + Path.DirectorySeparatorChar;
		// The en file in the sheet's folder gives the key order used to place appended lines.
		DefValueArray en = DefValueParser.Get(path + "en", true, null, null);
		for (int i = 2; i < args.Length; i++) {
			CompareFiles(xlsx, i, path, args[i], en);
		}
	}
	/// <summary>
	/// Rows are read from the first until a row or its key or language cell is missing; later
	/// duplicate keys replace earlier ones.
	/// </summary>
	private static void CreateFile(XSSFWorkbook xlsx, int offset, string path, string lang) {
		DefValueArray definition = new DefValueArray();
		for (int i = 0; i < xlsx.Count; i++) {
			ISheet sheet = xlsx.GetSheetAt(i);
			DefValueArray definition_sheet = new DefValueArray("", 0, sheet.SheetName);
			definition.AddOrReplaceChild(definition_sheet, true);

			int index = 0;
			IRow row = sheet.GetRow(index++);
			while (row != null) {
				ICell key = row.GetCell(0);
				ICell value = row.GetCell(offset);
				if (key == null || value == null) {
					break;
				}
				string k = key.RichStringCellValue.String;
				string v = value.RichStringCellValue.String;
				definition_sheet.AddOrReplaceValue(new DefValue() { name = k, value = v }, true);
				row = sheet.GetRow(index++);
			}
		}
		SaveDefinition(definition, path, lang);
	}
	/// <summary>
	/// Rebuilds the language file from the en file's layout: blank, section and short brace lines
	/// are copied, entry lines are translated.
	/// </summary>
	private static void SaveDefinition(DefValueArray definition, string path, string lang) {
		string[] original = File.ReadAllLines(path + "en");
		GrowArray<string> result = new GrowArray<string>(original.Length);
		DefValueArray language = null;
		for (int i = 0; i < original.Length; i++) {
			if (original[i].Length == 0) {
				result.Add(original[i]);
			} else if (char.IsLetter(original[i][0])) {
				language = definition.GetChild(original[i].Trim());
				result.Add(original[i]);
			} else if (original[i].Length > 2) {
				if (language != null) {
					string replace = ReplaceLine(language, original[i]);
					if (replace != null) {
						result.Add(replace);
					}
				}
			} else {
				result.Add(original[i]);
			}
		}
		File.WriteAllLines(path + lang, result.ToArray());
	}
	/// <summary>
	/// Returns the line unchanged unless it is exactly key=value;, and null when no translation
	/// differs from the English, so that entry is left out. Only the value is swapped; the key
	/// stays.
	/// </summary>
	private static string ReplaceLine(DefValueArray definition, string line) {
		string[] key_value = line.Split('=');
		if (key_value.Length != 2 || !key_value[1].EndsWith(';')) {
			return line;
		}
		key_value[1] = key_value[1].Substring(0, key_value[1].Length - 1);
		key_value[0] = definition.GetString(key_value[0].Trim(), key_value[1]);
		if (key_value[0] == key_value[1]) {
			return null;
		}
		return line.Remove(line.IndexOf('=') + 1) + key_value[0] + ';';
	}

	private static void CompareFiles(XSSFWorkbook xlsx, int offset, string path, string lang, DefValueArray en) {
		GrowArray<string> result = new GrowArray<string>(File.ReadAllLines(path + lang));

		for (int i = 0; i < xlsx.Count; i++) {
			ISheet sheet = xlsx.GetSheetAt(i);
			DefValueArray en_sheet = en.GetChild(sheet.SheetName);
			// Starts at row 0, as ConvertToXLSX writes the sheets and CreateFile reads them.
			int index = 0;
			IRow row = sheet.GetRow(index++);
			while (row != null) {
				ICell key = row.GetCell(0);
				ICell value = row.GetCell(offset);
				if (key == null || value == null) {
					break;
				}
				string k = key.RichStringCellValue.String;
				string v = value.RichStringCellValue.String;
				Append(result, sheet.SheetName, k, v, GetPreKey(en_sheet, k));
				row = sheet.GetRow(index++);
			}
		}
		File.WriteAllLines(path + lang, result.ToArray());
	}
	/// <summary>
	/// Returns the key preceding this one in the en section, or null when it is first or absent, or
	/// the en file has no such section.
	/// </summary>
	private static string GetPreKey(DefValueArray definition, string key) {
		if (definition == null) {
			return null;
		}
		for (int i = 1; i < definition.Values.Count; i++) {
			if(definition.Values[i].name == key) {
				return definition.Values[i - 1].name;
			}
		}
		return null;
	}
	private static void Append(GrowArray<string> lines, string section, string key, string value, string after) {
		int pos = 0;
		FindSection(lines, section, ref pos);
		// A missing section is appended at the end with pos left on its closing brace; a section
		// line that ends the file leaves pos past the end.
		if (pos >= lines.Count) {
			return;
		}
		FindPos(lines, key, after, ref pos);
		string text = $"  {key}={value};";
		// Any line containing the key text is overwritten, so a longer key containing this one
		// would match too; a closing brace never does.
		if (lines[pos].Contains(key)) {
			lines[pos] = text;
			return;
		}
		lines.Add(text, pos);
	}
	private static void FindSection(GrowArray<string> lines, string section, ref int pos) {
		while (pos < lines.Count) {
			if (lines[pos] == section) {
				// Skips the section line and its opening brace to the first entry.
				pos += 2;
				return;
			}
			pos++;
		}
		lines.Add("");
		lines.Add(section);
		lines.Add("{");
		lines.Add("}");
		pos = lines.Count - 1;
	}
	private static void FindPos(GrowArray<string> lines, string key, string after, ref int pos) {
		int previous = pos;
		// Stops at the section's closing brace; if the key is not found, pos returns to the line
		// after the last one containing the preceding key's name followed by '=', or the section
		// start, and the new line is inserted there.
		while (lines[pos] != "}") {
			if (after != null && lines[pos].Contains(after + '=')) {
				previous = pos + 1;
			} else if (lines[pos].Contains(key + '=')) {
				return;
			}
			pos++;
		}
		pos = previous;
	}
}
