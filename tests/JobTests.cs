/*
 * Runs the STBuild program end to end through its assembly entry point and checks what it prints
 * and the files it leaves. Each test gets a new temporary folder as the working directory, with an
 * "out" folder already in it. The test writes its inputs with Write and WriteWorkbook, calls Run
 * with command-line arguments, then checks file listings, file text, captured output or workbook
 * cells. Every relative path resolves inside that folder, so the constructor has to run first, and
 * Dispose removes the folder afterwards.
 */
using NPOI.XSSF.UserModel;
using STBuild;

// The jobs share the Console and the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace STBuild.Tests;

/// <summary>
/// Each test runs the program's entry point with the arguments a user types, in a folder of its
/// own.
/// </summary>
public class JobTests : IDisposable {
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own folder.
	/// </summary>
	private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory();

	public JobTests() {
		Directory.SetCurrentDirectory(folder.FullName);
		Directory.CreateDirectory("out");
	}
	/// <summary>
	/// Passing true deletes the folder together with everything the test and the program wrote into
	/// it.
	/// </summary>
	public void Dispose() => folder.Delete(true);

	private static string Run(params string[] args) {
		// The old writer is kept so that the finally block can restore it even when the program
		// throws, which keeps later tests from printing into a dead StringWriter.
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try {
			// The entry point is static, so the target is null; args is wrapped in an object[] so
			// that it arrives as the single string[] parameter instead of being spread over
			// several parameters.
			typeof(BuildControl).Assembly.EntryPoint.Invoke(null, new object[] { args });
		}
		finally {
			Console.SetOut(console);
		}
		return output.ToString();
	}
	private static void Write(string path, string text = "") {
		// Going through GetFullPath matters for a bare name such as "en": GetDirectoryName("en")
		// is empty, and CreateDirectory would reject it.
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		File.WriteAllText(path, text);
	}
	private static string[] Files(string path) {
		// Paths are made relative to the given root and sorted, so the assertions don't depend on
		// the order the file system returns them in.
		return Directory.GetFiles(path, "*", SearchOption.AllDirectories).Select(file => Path.GetRelativePath(path, file)).Order().ToArray();
	}
	/// <summary>
	/// A sheet per section, a row per entry: key, English, then the languages.
	/// </summary>
	private static void WriteWorkbook(string path, params (string name, string[][] rows)[] sheets) {
		XSSFWorkbook workbook = new XSSFWorkbook();
		foreach ((string name, string[][] rows) in sheets) {
			NPOI.SS.UserModel.ISheet sheet = workbook.CreateSheet(name);
			for (int i = 0; i < rows.Length; i++) {
				// Rows start at index 0 with no header row, so the first entry of a sheet is row
				// 0.
				NPOI.SS.UserModel.IRow row = sheet.CreateRow(i);
				for (int j = 0; j < rows[i].Length; j++)
					row.CreateCell(j).SetCellValue(rows[i][j]);
			}
		}
		using FileStream stream = new FileStream(path, FileMode.Create);
		// The using declaration closes the stream when the method returns.
		workbook.Write(stream);
	}

	[Fact]
	public void BuildCopiesFilesByExtensionRules() {
		// ".png;" is a child with no body; only the .png files are expected in out, with their
		// subfolder kept, and c.jpg left behind.
		Write("build.define", "src=assets/;\nExtensions\n{\n  .png;\n}\n");
		Write("assets/a.png");
		Write("assets/sub/b.png");
		Write("assets/c.jpg");

		string output = Run("build.define", "out");

		Assert.Equal(new[] { "assets/a.png", "assets/sub/b.png" }, Files("out"));
		Assert.Contains("Copied: " + Path.GetFullPath("assets/a.png"), output);
	}

	[Fact]
	public void BuildKeepsExceptionsOutCopiesSpecificAndSkipsUnchangedCopies() {
		// c.png has a c.dds beside it and is expected to be left out. The folder entry brings all
		// of its files whatever their extension, and missing.bin is expected to cause no error.
		Write("build.define", "src=assets/;\nExtensions { .png { Exceptions { .dds; } } }\nSpecific { extra.bin; folder; missing.bin; }\n");
		Write("assets/a.png");
		Write("assets/c.png");
		Write("assets/c.dds");
		Write("extra.bin");
		Write("folder/x.any");
		Write("folder/sub/y.png");
		Write("folder/sub/z.any");

		Run("build.define", "out/");
		string again = Run("build.define", "out/");
		// Moving extra.bin's write time an hour ahead makes it the only file the third run copies,
		// while the unchanged second run prints nothing.
		File.SetLastWriteTime("extra.bin", DateTime.Now.AddHours(1));
		string changed = Run("build.define", "out/");

		Assert.Equal(new[] { "assets/a.png", "extra.bin", "folder/sub/y.png", "folder/x.any" }, Files("out"));
		Assert.Equal("", again);
		Assert.Equal("Copied: " + Path.GetFullPath("extra.bin"), changed.Trim());
	}

	[Fact]
	public void BuildSavesDefinitionsAndTheFilesTheyName() {
		// u.rsu is expected to follow u.png although no value names it, and c.png, named by
		// nothing, stays out.
		Write("build.define", "src=defs/;\nfiles_src=files/;\nExtensions { .png; .rsu; }\nDefinitions { units.def; }\n");
		Write("defs/units.def", "Unit\n{\n  filename=u.png;\n  filenames=a.png, b.png;\n}\n");
		foreach (string file in new[] { "u.png", "u.rsu", "a.png", "b.png", "c.png" })
			Write("files/" + file);

		Run("build.define", "out/");

		Assert.Equal(new[] { "defs/units.defp", "files/a.png", "files/b.png", "files/u.png", "files/u.rsu" }, Files("out"));
		string saved = File.ReadAllText("out/defs/units.defp");
		Assert.Contains("Unit", saved);
		Assert.Contains("a.png, b.png", saved);
	}

	[Fact]
	public void BuildKeepsListedChildrenAndConstantsAndBringsStsiCompanions() {
		// DEMO keeps demo.png and drops full.png. Bus is matched through the name value of a
		// Definition node, Truck isn't listed, and Plane doesn't exist.
		Write("build.define", "src=defs/;\nfiles_src=files/;\nconstants=DEMO;\nExtensions { .png; .stsi; .rsd; .rsw; }\nDefinitions { sub/vehicles.def { Car; Bus; Plane; } }\n");
		Write("defs/sub/vehicles.def", "Car\n{\n  icon=car.png;\n#if DEMO\n  icon_off=demo.png;\n#endif\n#if FULL\n  filename=full.png;\n#endif\n}\nDefinition { name=Bus; stsi=bus.stsi; }\nTruck { icon=truck.png; }\n");
		foreach (string file in new[] { "car.png", "truck.png", "demo.png", "full.png", "bus.stsi", "bus.png", "bus.rsd", "bus.rsw", "bus.rsu" })
			Write("files/" + file);

		Run("build.define", "out/");

		Assert.Equal(new[] { "defs/sub/vehicles.defp", "files/bus.png", "files/bus.rsd", "files/bus.rsw", "files/bus.stsi", "files/car.png", "files/demo.png" }, Files("out"));
		string saved = File.ReadAllText("out/defs/sub/vehicles.defp");
		Assert.Contains("Bus", saved);
		Assert.DoesNotContain("Truck", saved);
	}

	[Fact]
	public void CompareWritesNewAndChangedEntriesOnly() {
		// Expected: A with only y=2, B whole, and nothing for C, which is equal, or for D, which
		// is only in old.
		Write("new.def", "A\n{\n  x=1;\n  y=2;\n  Inner { k=1; }\n}\nB { z=3; }\nC { w=1; }\n");
		Write("old.def", "A\n{\n  x=1;\n  y=1;\n  Inner { k=1; }\n}\nC { w=1; }\nD { q=1; }\n");

		Run("compare", "new.def", "old.def", "result.def");

		Assert.Equal(new[] { "A", "{", "  y=2;", "}", "B", "{", "  z=3;", "}" }, File.ReadAllLines("result.def"));
	}

	[Fact]
	public void XlsxWritesASheetPerSection() {
		Write("lang/en", "Main\n{\n  Ok=OK;\n  Quit=Quit game;\n}\n\nOther\n{\n  Back=Back;\n}\n");

		Assert.Equal("Converted lang/en to lang/en.xlsx.", Run("xlsx", "lang/en").Trim());

		XSSFWorkbook workbook = new XSSFWorkbook("lang/en.xlsx");
		Assert.Equal(2, workbook.Count);
		Assert.Equal("Other", workbook.GetSheetAt(1).SheetName);
		NPOI.SS.UserModel.IRow row = workbook.GetSheet("Main").GetRow(1);
		// Row 1 of Main is Quit because Ok takes row 0; the key is in column 0 and the English
		// text in column 1.
		Assert.Equal("Quit", row.GetCell(0).StringCellValue);
		Assert.Equal("Quit game", row.GetCell(1).StringCellValue);
	}

	[Fact]
	public void XlsxWritesLanguageFilesLaidOutLikeEnglish() {
		Write("en", "Main\n{\n  Ok=OK;\n  Quit=Quit game;\n}\n\nOther\n{\n  Back=Back;\n}\n");
		// de reads column 2 and fr column 3. Entries equal to the English text are expected to be
		// dropped while their sections stay.
		WriteWorkbook("en.xlsx",
			("Main", new[] { new[] { "Ok", "OK", "Gut", "Bien" }, new[] { "Quit", "Quit game", "Spiel beenden", "Quit game" } }),
			("Other", new[] { new[] { "Back", "Back", "Back", "Retour" } }));

		Run("xlsx", "en.xlsx", "de", "fr");

		Assert.Equal(new[] { "Main", "{", "  Ok=Gut;", "  Quit=Spiel beenden;", "}", "", "Other", "{", "}" }, File.ReadAllLines("de"));
		Assert.Equal(new[] { "Main", "{", "  Ok=Bien;", "}", "", "Other", "{", "  Back=Retour;", "}" }, File.ReadAllLines("fr"));
	}

	[Fact]
	public void AppendMergesTranslationsIntoTheLanguageFile() {
		Write("lang/en", "Main\n{\n  Cancel=Cancel;\n  Ok=OK;\n  Save=Save;\n  Copy=Copy;\n  Load=Load;\n}\n\nOther\n{\n  Quit=Quit;\n  Back=Back;\n}\n");
		Write("lang/de", "Main\n{\n  Ok=Gut;\n  Load=Laden;\n}\n");
		WriteWorkbook("lang/en.xlsx",
			("Main", new[] { new[] { "Cancel", "Cancel", "Abbrechen" }, new[] { "Ok", "OK", "Okay" }, new[] { "Save", "Save", "Speichern" }, new[] { "Copy", "Copy", "Kopieren" } }),
			("Other", new[] { new[] { "Quit", "Quit", "Beenden" }, new[] { "Back", "Back", "Zurück" } }));

		// The expected result replaces Ok, keeps Load from the old de file, adds the missing
		// entries in English order and adds Other.
		Run("append", "lang/en.xlsx", "de");

		Assert.Equal(new[] { "Main", "{", "  Cancel=Abbrechen;", "  Ok=Okay;", "  Save=Speichern;", "  Copy=Kopieren;", "  Load=Laden;", "}",
			"", "Other", "{", "  Quit=Beenden;", "  Back=Zurück;", "}" }, File.ReadAllLines("lang/de"));
	}

	[Fact]
	public void OtherArgumentsAreRefused() {
		// "compare" counts as one of the three arguments.
		Assert.Contains("3 arguments were given.", Run("compare", "new.def", "old.def"));
		Write("build.define");
		Assert.Contains("Directory was not found: missing/", Run("build.define", "missing/"));
	}
}
