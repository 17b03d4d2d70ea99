/*
 * These tests check ProxyController failover: a call starts on one registered URL and moves on to
 * the others when it throws or when a result check rejects its value. WordCountHost serves a word
 * count service on a free local port for the one test that makes real calls, while the others use
 * unreachable .invalid addresses in lambdas that never contact them. Because the URL registry is
 * static per type argument, every test uses its own empty proxy subclass so registrations don't
 * leak between tests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ProxyUtilExample;
using ProxyUtilLibrary;
using Xunit;

namespace Tests
{
    public class ProxyControllerTests
    {
        // Each test registers its own proxy type: the URL registry is kept per proxy type.
        public class UnregisteredProxy : WordCountProxy { }
        public class FailoverProxy : WordCountProxy { }
        public class ResultCheckProxy : WordCountProxy { }
        public class HandlerProxy : WordCountProxy { }
        public class NoInternetProxy : WordCountProxy { }

        [Fact]
        public void CallWithFailover_AnswersFromLiveUrlAfterDeadOne()
        {
            // Disposing the host at the end of the block stops the service.
            using (var host = new WordCountHost(WordCountHost.FreePort()))
            {
                // A second free port with nothing started on it gives a URL whose calls fail.
                string dead = "http://127.0.0.1:" + WordCountHost.FreePort() + "/WordCount.asmx";
                ProxyController<FailoverProxy>.RegisterWsUrls(new[] { dead, host.Url });
                // Each call starts on a random URL: call until one has started on the dead URL.
                List<string> tried;
                // A call that happens to start on the live URL succeeds first time, so the loop
                // repeats until the dead-then-live path has been exercised.
                do
                {
                    tried = new List<string>();
                    FailoverProxy proxy = null;
                    // The lambda reads proxy through the ref variable, which the controller points
                    // at the next URL before each attempt, so tried records the order of URLs.
                    int words = ProxyController<FailoverProxy>.CallWsWithFailover(ref proxy, () => { tried.Add(proxy.Url); return proxy.CountWords("pick pack and ship"); });
                    Assert.Equal(4, words);
                    // After failover the proxy is left on the URL that answered.
                    Assert.Equal(host.Url, proxy.Url);
                }
                while (tried[0] != dead);
                Assert.Equal(new[] { dead, host.Url }, tried);
            }
        }

        [Fact]
        public void Controller_RequiresRegisteredUrls()
        {
            UnregisteredProxy proxy = null;
            // This proxy type never had URLs registered, so the controller throws before making
            // any call.
            var ex = Assert.Throws<ApplicationException>(() => ProxyController<UnregisteredProxy>.CallWsWithFailover(ref proxy, () => 1));
            Assert.Contains("There is no URLs populated", ex.Message);
        }

        [Fact]
        public void CheckResultFailed_SendsCallToNextUrl()
        {
            ProxyController<ResultCheckProxy>.RegisterWsUrls(new[] { "http://a.invalid/", "http://b.invalid/", "http://c.invalid/" });
            var urls = new List<string>();
            ResultCheckProxy proxy = null;
            // The check treats results below 2 as failed: the first attempt returns 1 and is
            // retried on a different URL, which returns 2 and is accepted.
            int result = ProxyController<ResultCheckProxy>.CallWsWithFailover(ref proxy, () => { urls.Add(proxy.Url); return urls.Count; }, r => r < 2);

            Assert.Equal(2, result);
            Assert.Equal(2, urls.Count);
            Assert.NotEqual(urls[0], urls[1]);

            // Every result judged failed: the last one comes back once the retries are used up.
            urls.Clear();
            // A check that is always true rejects every result, so all retries are used.
            int last = ProxyController<ResultCheckProxy>.CallWsWithFailover(ref proxy, () => { urls.Add(proxy.Url); return urls.Count; }, r => true);
            Assert.Equal(7, last); // the first address, then 2 retries per registered address
        }

        [Fact]
        public void CustomHandler_ReceivesLastExceptionOnce()
        {
            ProxyController<HandlerProxy>.RegisterWsUrls(new[] { "http://a.invalid/", "http://b.invalid/" });
            var handled = new List<Exception>();
            int calls = 0;
            HandlerProxy proxy = null;
            // The explicit int is needed because a lambda that only throws gives no return type to
            // infer; passing a handler makes the call return a value instead of rethrowing.
            int result = ProxyController<HandlerProxy>.CallWsWithFailover<int>(ref proxy, () => throw new InvalidOperationException("try " + ++calls), null, handled.Add);

            // Once the retries run out, the handled call returns the default value of int.
            Assert.Equal(0, result);
            Assert.Equal(5, calls); // the first address, then 2 retries per registered address
            Assert.Single(handled);
            // Earlier failures are not passed on; only the fifth and last exception reaches the
            // handler.
            Assert.Equal("try 5", handled[0].Message);
        }

        [Fact]
        public void LastError_NameResolutionBecomesNoInternetOthersRethrown()
        {
            ProxyController<NoInternetProxy>.RegisterWsUrls(new[] { "http://nohost.invalid/" });
            NoInternetProxy proxy = null;
            // A WebException whose message reports an unresolvable remote name is turned into
            // NoInternetException.
            Assert.Throws<NoInternetException>(() => ProxyController<NoInternetProxy>.CallWsWithFailover<int>(ref proxy,
                () => throw new WebException("The remote name could not be resolved: 'nohost.invalid'")));

            // Any other WebException from the last attempt is rethrown with its message unchanged.
            var other = Assert.Throws<WebException>(() => ProxyController<NoInternetProxy>.CallWsWithFailover<int>(ref proxy,
                () => throw new WebException("The operation has timed out")));
            Assert.Equal("The operation has timed out", other.Message);
        }
    }
}
