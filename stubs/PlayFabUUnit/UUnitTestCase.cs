// Stand-in for the PlayFab SDK's UUnit test harness (PlayFab.UUnit.UUnitTestCase): the base of a test
// case; each [UUnitTest] method is one test, run on a fresh instance between SetUp and TearDown. A test
// fails by throwing.
namespace PlayFab.UUnit
{
	public abstract class UUnitTestCase
	{
		public virtual void SetUp()
		{
		}

		public virtual void TearDown()
		{
		}
	}
}
