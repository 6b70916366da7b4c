// Stand-in for the maker's STVisual library, which no registry serves: only what STBuild calls.
namespace STVisual.IO;

/// <summary>
/// A growing byte buffer: ints little-endian, strings as UTF-8 behind their length.
/// </summary>
public class SavingStream {
	private readonly MemoryStream buffer;
	private readonly BinaryWriter writer;

	public SavingStream(int capacity) {
		buffer = new MemoryStream(capacity);
		writer = new BinaryWriter(buffer);
	}
	public void Write(int value) => writer.Write(value);
	public void Write(string value) => writer.Write(value);
	/// <summary>
	/// Writes the bytes gathered so far to stream.
	/// </summary>
	public void Write(Stream stream) {
		writer.Flush();
		buffer.WriteTo(stream);
	}
}
