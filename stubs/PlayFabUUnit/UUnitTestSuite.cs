// Stand-in for the PlayFab SDK's UUnit test harness (PlayFab.UUnit.UUnitTestSuite): finds the test
// cases by reflection and runs them one at a time, keeping the results.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PlayFab.UUnit
{
	public class UUnitTestSuite
	{
		readonly List<MethodInfo> tests = new List<MethodInfo>();
		readonly UUnitTestResult result = new UUnitTestResult();
		int next;

		// Adds every [UUnitTest] method of every concrete class, in the loaded assemblies, that derives
		// from testCaseType.
		public void FindAndAddAllTestCases(Type testCaseType)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type type in types)
				{
					if (type == null || type.IsAbstract || !testCaseType.IsAssignableFrom(type))
						continue;
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
					{
						if (method.GetParameters().Length == 0 && method.IsDefined(typeof(UUnitTestAttribute), true))
							tests.Add(method);
					}
				}
			}
		}

		// Runs the next test; true once every test has run.
		public bool RunOneTest()
		{
			if (next < tests.Count)
			{
				MethodInfo test = tests[next++];
				string name = test.DeclaringType.Name + "." + test.Name;
				try
				{
					UUnitTestCase testCase = (UUnitTestCase)Activator.CreateInstance(test.ReflectedType);
					testCase.SetUp();
					try
					{
						test.Invoke(testCase, null);
					}
					finally
					{
						testCase.TearDown();
					}
					result.TestPassed();
				}
				catch (Exception e)
				{
					Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
					result.TestFailed(name, cause.GetType().Name + ": " + cause.Message);
				}
			}
			return next >= tests.Count;
		}

		public UUnitTestResult GetResults()
		{
			return result;
		}
	}
}
