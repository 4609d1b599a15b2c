// Stand-in for the PlayFab SDK's UUnit test harness (PlayFab.UUnit.UUnitTestResult): the tally of a
// test run and the failures, summed up as text.
using System.Collections.Generic;
using System.Text;

namespace PlayFab.UUnit
{
	public class UUnitTestResult
	{
		public int runCount { get; private set; }
		public int failedCount { get; private set; }
		readonly List<string> failures = new List<string>();

		internal void TestPassed()
		{
			runCount++;
		}

		internal void TestFailed(string testName, string message)
		{
			runCount++;
			failedCount++;
			failures.Add(testName + ": " + message);
		}

		public string Summary()
		{
			StringBuilder text = new StringBuilder();
			text.Append(runCount).Append(" tests run, ").Append(runCount - failedCount).Append(" passed, ").Append(failedCount).Append(" failed");
			foreach (string failure in failures)
				text.Append('\n').Append("FAILED ").Append(failure);
			return text.ToString();
		}
	}
}
