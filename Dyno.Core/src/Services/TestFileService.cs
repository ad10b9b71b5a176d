/*
 * Stores test results as single JSON documents, one file per test, under the test files folder
 * taken from settings.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Models;
using System.Text.Json;

namespace Dyno.Core.Services;

public class TestFileService
{
	private readonly SettingsService _settingsService;

	private readonly string _testFilesRootFolder;

	public TestFileService(SettingsService settingsService)
	{
		_settingsService = settingsService;
		// The folder is captured at construction, so settings must be initialized before this
		// service is built.
		_testFilesRootFolder = _settingsService.PathsConfiguration.TestFilesFolderPath;
	}

	public void WriteTestFile(string fileName, TestResultData testResultData)
	{
		var filePath = Path.Combine(_testFilesRootFolder, fileName);

		var text = System.Text.Json.JsonSerializer.Serialize(testResultData);

		File.WriteAllText(filePath, text);

	}

	public TestResultData ReadTestFile(string fileName)
	{
		var fileInfo = new FileInfo(fileName);
		if(string.IsNullOrEmpty(fileInfo.Extension))
		{
			// A name without an extension gets .json, so "run42" reads "run42.json". WriteTestFile
			// does not add it, so writers must give the extension themselves.
			fileName = fileName + ".json";
		}

		var filePath = Path.Combine(_testFilesRootFolder, fileName);
		var text = File.ReadAllText(filePath);
		return JsonSerializer.Deserialize<TestResultData>(text);
	}

}
