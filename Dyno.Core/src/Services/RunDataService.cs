/*
 * Loads the stored data for a run entity, choosing the file reader by the run's test type. Log
 * runs read a ChannelLogData file through LogFileService and fill only CalculatedData. Every other
 * type reads a test result file through TestFileService and fills all four RunData properties.
 */
using Dyno.Core.Models;
using Dyno.Database.Entities;

namespace Dyno.Core.Services;

public class RunDataService
{
	private readonly LogFileService _logFileService;
	private readonly TestFileService _testFileService;

	public RunDataService(
		LogFileService logFileService,
		TestFileService testFileService
		)
	{
		_logFileService = logFileService;
		_testFileService = testFileService;
	}

	public RunData GetRunData(Run runEntity)
	{
		var runData = new RunData();

		// TestType is stored as text, so it is matched against the enum member name; any other
		// string goes to the test-file branch.
		if (runEntity.TestType == Models.Enums.TestType.Log.ToString())
		{
			var logFileData = _logFileService.ReadChannelLogData(runEntity.FileName);
			runData.CalculatedData = logFileData.CalculatedData;
		}
		else
		{
			var testResultData = _testFileService.ReadTestFile(runEntity.FileName);

			runData.SourceData = testResultData.SourceData;
			runData.CalculatedData = testResultData.CalculatedData;
			runData.LossesData = testResultData.LossesData;
			runData.LossesCoefficients = testResultData.LossesCoefficients;
		}

		return runData;
	}

}

public class RunData
{
	public IEnumerable<Eventing.Events.SourceDataEventReceived> SourceData { get; set; }
	public IEnumerable<IEnumerable<ChannelValue>> CalculatedData { get; set; }
	public IEnumerable<DataPoint> LossesData { get; set; }
	public IEnumerable<double> LossesCoefficients { get; set; }
}
