// Stand-in for the PlayFab SDK's UUnit test harness (PlayFab.UUnit.UUnitTestAttribute): marks a
// method of a UUnitTestCase as a test.
using System;

namespace PlayFab.UUnit
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class UUnitTestAttribute : Attribute
	{
	}
}
