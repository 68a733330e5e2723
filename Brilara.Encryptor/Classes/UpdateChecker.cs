/*
 * Downloads a plain-text version file over HTTP and turns it into an UpdateResult, recording the
 * time of each successful check through UpdateFlag. Exceptions raised by the network, by parsing
 * or by a file with too few lines are caught and reported through Result false and ErrorMessage
 * instead of being thrown.
 */
using Brilara.Common.Core.Elementals;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Brilara.Encryptor.Classes;

public class UpdateChecker
{
	private readonly Translator _translator = Translator.Instance;

	public async Task<UpdateResult> CheckForUpdates()
	{
		UpdateResult retVal = new UpdateResult();

		try
		{
			// BRILARA_ENCRYPTOR_UPDATE_URL points the check at another server.
			Uri updateFile = new Uri(Environment.GetEnvironmentVariable("BRILARA_ENCRYPTOR_UPDATE_URL") ?? "https://www.updates.example/Encryptor_Version.txt");

			using var httpClient = new HttpClient();

			using Stream updateStream = await httpClient.GetStreamAsync(updateFile).ConfigureAwait(true);

			using var memStream = new MemoryStream();
			{
				await updateStream.CopyToAsync(memStream).ConfigureAwait(false);
				await updateStream.FlushAsync().ConfigureAwait(false);

				memStream.Position = 0;
				using TextReader tReader = new StreamReader(memStream, Encoding.UTF8);
				{
					// Line endings are made uniform before splitting; index 1 holds the version,
					// index 2 a yyyy-MM-dd date, and index 4 onward the release notes, while
					// indexes 0 and 3 are not read.
					var stringArray = tReader.ReadToEnd().ReplaceLineEndings("\r\n").Split("\r\n", StringSplitOptions.None) ?? throw new IOException(_translator[(int)StringList.STR_WARNING_MSG_INVALID_SERVER_RESPONSE]);

					retVal.Result = true;
					retVal.NewVersionFound = !AssemblyCore.ApplicationVersion.Equals(stringArray[1], StringComparison.OrdinalIgnoreCase);
					retVal.Version = stringArray[1];
					retVal.TimeStamp = DateTime.ParseExact(stringArray[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
					retVal.VersionDetails = string.Join("\r\n", stringArray[4..]);

					UpdateFlag.SetLastUpdate();
				}
			}
		}
		catch (Exception e)
		{
			retVal.Result = false;
			retVal.ErrorMessage = e.Message;
		}

		return retVal;
	}

}
