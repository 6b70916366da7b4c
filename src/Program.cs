/*
 * Picks a mode from the arguments. "xlsx" converts one way or the other depending on the file
 * ending, "compare" diffs two definitions into a third path, and "append" merges spreadsheet
 * columns into language files. Any other arguments run a build from a definition file into an
 * existing directory.
 */
namespace STBuild;

internal class Program {
	static void Main(string[] args) {
		if (args.Length >= 2) {
			if (args[0] == "xlsx" && File.Exists(args[1])) {
				if (args[1].EndsWith(".xlsx")) {
					string result = args[1].Replace(".xlsx", ".txt");
					SheetConverter.ConvertFromXLSX(args, result);
					Console.WriteLine($"Converted {args[1]} to {result}.");
					return;
				}
				// Any file not ending in .xlsx is treated as text, e.g. "lang.txt" becomes
				// "lang.xlsx".
				string workbook = args[1].Replace(".txt", "") + ".xlsx";
				SheetConverter.ConvertToXLSX(args[1], workbook);
				Console.WriteLine($"Converted {args[1]} to {workbook}.");
				return;
			}
			if (args[0] == "compare" && args.Length == 4) {
				Comparer.Compare(args[1], args[2], args[3]);
				return;
			}
			if (args[0] == "append" && args.Length > 2) {
				SheetConverter.AppendFromXLSX(args);
				return;
			}
		}
		// Mode words with the wrong argument count also end up here, e.g. "compare a b" is checked
		// as a build.
		if (args.Length < 2 || !File.Exists(args[0]) || !Directory.Exists(args[1])) {
			Console.WriteLine("Invalid arguments. First needs to be build.define and second output directory.");
			if (args.Length == 2) {
				Console.WriteLine("Arguments given: " + args[0] + "    " + args[1]);
				if (!File.Exists(args[0])) {
					Console.WriteLine("File was not found: " + args[0]);
				}
				else {
					Console.WriteLine("Directory was not found: " + args[1]);
				}
			}
			else {
				Console.WriteLine(args.Length.ToString() + " arguments were given.");
			}
			return;
		}
		BuildControl.Run(args[0], args[1]);
	}
}
