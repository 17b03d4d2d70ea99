using System;
using ProxyUtilLibrary;

namespace ProxyUtilExample
{
    /// <summary>
    /// Hosts the word count service, registers a dead URL beside it and calls the service with
    /// failover: dotnet run --project 003_ProxyUtilLibrary/example -- "text to count"
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string text = args.Length > 0 ? string.Join(" ", args) : "one two three";
            using (var host = new WordCountHost(WordCountHost.FreePort()))
            {
                string deadUrl = string.Format("http://127.0.0.1:{0}/WordCount.asmx", WordCountHost.FreePort());
                ProxyController<WordCountProxy>.RegisterWsUrls(new[] { deadUrl, host.Url });
                Console.WriteLine("Registered: {0} (nothing answers), {1}", deadUrl, host.Url);

                WordCountProxy proxy = null;
                int words = ProxyController<WordCountProxy>.CallWsWithFailover(ref proxy, () => proxy.CountWords(text));
                Console.WriteLine("Answered by {0}: \"{1}\" has {2} words", proxy.Url, text, words);
            }
        }
    }
}
