// Stand-in for the Facebook SDK's result types (Facebook.Unity IResult, ILoginResult, IGraphResult,
// IAppRequestResult, IShareResult): what a request answers - an error or not, cancelled or not, the
// raw JSON text and its parsed dictionary, and per request the token or the invited ids.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
		IEnumerable<string> To { get; }
	}

	public interface IShareResult : IResult
	{
	}

	// The one answer type the stand-in gives for every request.
	internal class StandInResult : ILoginResult, IGraphResult, IAppRequestResult, IShareResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public AccessToken AccessToken { get; set; }
		public IEnumerable<string> To { get; set; }
	}
}
