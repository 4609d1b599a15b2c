/*
 * Runs the UUnit suite one test per frame. Start collects every test case deriving from
 * UUnitTestCase, and each Update runs one test. Once the suite reports it has finished, the
 * summary is logged and the runner's GameObject is destroyed.
 */
using UnityEngine;

namespace PlayFab.UUnit
{
    public class UnityIncrementalTestRunner : MonoBehaviour
    {
        UUnit.UUnitTestSuite suite = new UUnit.UUnitTestSuite();

        public UnityIncrementalTestRunner()
        {
        }

        // Use this for initialization
        public void Start()
        {
            suite.FindAndAddAllTestCases(typeof(UUnit.UUnitTestCase));
        }

        // Update is called once per frame
        public void Update()
        {
            bool finished = suite.RunOneTest();
            if (finished)
            {
                UUnit.UUnitTestResult result = suite.GetResults();
                Debug.Log(result.Summary());

                // Destroying the GameObject stops further Update calls, so the summary is logged
                // only once.
                Object.Destroy(this.gameObject);
            }
        }
    }
}
