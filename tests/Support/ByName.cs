using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestCollectionOrderer("Tests.ByName", "Tests")]
[assembly: TestCaseOrderer("Tests.ByName", "Tests")]

namespace Tests
{
    /// <summary>
    /// Runs the test classes and their tests in the order of their names, so that every run meets
    /// the process-wide singletons (the app's plain stores) in the same state.
    /// </summary>
    public class ByName : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName, System.StringComparer.Ordinal);
        }

        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, System.StringComparer.Ordinal);
        }
    }
}
