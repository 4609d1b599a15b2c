// Stand-in for PlayFab SDK's ClientModels: the cloud-script request and result.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	/// <summary>
	/// Holds far fewer fields than the SDK's cloud-script request and result.
	/// </summary>
	public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; }
	public class ExecuteCloudScriptResult
	{
		public object FunctionResult;
		public ScriptExecutionError Error;
		public List<LogStatement> Logs;
	}
	public class ScriptExecutionError { public string Message; public string StackTrace; }
	public class LogStatement { public string Level; public string Message; public object Data; }
}
