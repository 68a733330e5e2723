using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Brilara.DiskProfiler.Models;

/// <summary>
/// Class used to create export files
/// </summary>
public static class ExportModel
{
	/// <summary>
	/// Creates a file with the contents as lines
	/// </summary>
	/// <param name="fileName">The file's path to create</param>
	/// <param name="data">The collection with data to export</param>
	/// <returns>A string object with the error, if any, otherwise returns null</returns>
	public static async Task<string?> ExportToTextAsync(string fileName, Collection<StatItemFS> data)
	{
		// The file is built and written on the thread pool. The await resumes on the caller's
		// context.
		return await Task.Run(() => ExportToText(fileName, data)).ConfigureAwait(true);
	}

	/// <summary>
	/// Creates a file with the contents as lines
	/// </summary>
	/// <param name="fileName">The file's path to create</param>
	/// <param name="data">The data to export</param>
	/// <returns>A string object with the error, if any, otherwise returns null</returns>
	private static string? ExportToText(string fileName, Collection<StatItemFS> data)
	{
		StringBuilder contents = new();

		// Directories come first, then larger sizes, then names in ascending order.
		foreach (var item in data.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Size)
			.ThenBy(x => x.Name))
		{
			contents.AppendLine(item.ExportAsText());
			// Adds a blank line after each item.
			contents.AppendLine();
		}

		try
		{
			// The whole text is built in memory before one write, and any existing file is
			// overwritten.
			File.WriteAllText(fileName, contents.ToString(), Encoding.UTF8);
			return null;
		}
		catch (Exception ex)
		{
			// Failures are returned as the exception message instead of thrown, and null means
			// success.
			return ex.Message;
		}
	}

	/// <summary>
	/// Creates a Json file with the contents
	/// </summary>
	/// <param name="fileName">The file's path to create</param>
	/// <param name="data">The collection with data to export</param>
	/// <returns>A string object with the error, if any, otherwise returns null</returns>
	public static async Task<string?> ExportToJsonAsync(string fileName, Collection<StatItemFS> data)
	{
		return await Task.Run(() => ExportToJson(fileName, data))
			.ConfigureAwait(true);
	}

	/// <summary>
	/// Creates a Json file with the contents
	/// </summary>
	/// <param name="fileName">The file's path to create</param>
	/// <param name="data">The collection with data to export</param>
	/// <returns>A string object with the error, if any, otherwise returns null</returns>
	private static string? ExportToJson(string fileName, Collection<StatItemFS> data)
	{
		StringBuilder contents = new();
		// Uses the same ordering as the text export, so both files list items in the same
		// sequence.
		var ordered = data.OrderByDescending(x => x.IsDirectory).ThenByDescending(x => x.Size)
			.ThenBy(x => x.Name);

		// The items form one JSON array, separated by commas.
		contents.AppendLine("[");
		contents.AppendLine(string.Join("," + Environment.NewLine, ordered.Select(item => item.ExportAsJson())));
		contents.AppendLine("]");

		try
		{
			// JSON text carries no byte order mark.
			File.WriteAllText(fileName, contents.ToString(), new UTF8Encoding(false));
			return null;
		}
		catch (Exception ex)
		{
			return ex.Message;
		}
	}
}
