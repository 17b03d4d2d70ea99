using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.ProxyTestsLast", "Tests")]

namespace Tests
{
    /// <summary>
    /// Under Mono, the first SOAP client proxy made in a test AppDomain switches the domain's
    /// configuration to machine.config, so app settings read after it come back empty. The
    /// ProxyController tests therefore run after every other test.
    /// </summary>
    public class ProxyTestsLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName.Contains(nameof(ProxyControllerTests)));
        }
    }
}
