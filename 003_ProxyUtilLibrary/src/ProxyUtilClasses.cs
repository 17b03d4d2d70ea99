using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Services.Protocols;

namespace ProxyUtilLibrary
{
	public class NoInternetException : System.ApplicationException {
		public override string Message
		{
			get
			{
				return "Please check Internet connection.";
			}
		}
	}

	public class ProxyController<ProxyType> where ProxyType : System.Web.Services.Protocols.SoapHttpClientProtocol {
				
		private ProxyType proxyClient = null;
		private int mwsProxyIndex;
		private int mwxProxyRetryCount;
		private int mwxProxyRetryMax;
		/// <summary>
		/// Each closed ProxyController&lt;T&gt; has its own copy of this static field, so the
		/// dictionary only ever holds the entry for its own ProxyType.
		/// </summary>
		protected static Dictionary<Type, string[]> urlsForEachProxyType;
		protected string[] proxyUrls;

		public ProxyController()
		{
			mwsProxyIndex = -1;
			mwxProxyRetryCount = 0;

			// The dictionary indexer needs RegisterWsUrls to have been called for this ProxyType
			// before any controller is created.
			if (ProxyController<ProxyType>.urlsForEachProxyType != null
							&& ProxyController<ProxyType>.urlsForEachProxyType[typeof(ProxyType)] != null)
			{
				proxyUrls = ProxyController<ProxyType>.urlsForEachProxyType[typeof(ProxyType)];
			}

			if (proxyUrls == null || proxyUrls.Length == 0) 
			{
				throw new ApplicationException("There is no URLs populated for " + "ProxyController<" + typeof(ProxyType).ToString() + ">");
			}
			// Each address can be tried about twice. With 3 URLs the maximum is 6, so a call runs
			// once on the random start address and then up to 6 more times on failover addresses,
			// 7 times in all.
			mwxProxyRetryMax = proxyUrls.Length * 2;
		}

		public ProxyType GetNewRandomClient()
		{
			Random random = new Random((int)DateTime.Now.Ticks);
			// Picking a random start address spreads the first calls across all registered
			// addresses.
			mwsProxyIndex = random.Next(0, proxyUrls.Length);

			// One proxy instance is reused, and only its Url changes between attempts.
			if (this.proxyClient == null)
			{
				this.proxyClient = (ProxyType)Activator.CreateInstance(typeof(ProxyType));
			}

			this.proxyClient.Url = proxyUrls[mwsProxyIndex];
			// Resetting the count here gives every new random start the full retry budget.
			mwxProxyRetryCount = 0;
			return proxyClient;
		}

		public ProxyType GetCurrentClient()
		{
			if (this.proxyClient == null)
			{
				return GetNewRandomClient();
			}
			return this.proxyClient;
		}
				
		public ProxyType GetNextFailoverClient()
		{
			mwsProxyIndex++;                
			mwxProxyRetryCount++;

			string[] urls = ProxyController<ProxyType>.urlsForEachProxyType[typeof(ProxyType)];

			// A null result means the retry budget is used up, and CallWsWithFailover treats it as
			// the signal to stop.
			if (mwxProxyRetryCount > mwxProxyRetryMax)							
			{
				return null;
			}
			// Wrapping to 0 lets failover go through the addresses in a circle from the random
			// start.
			if (mwsProxyIndex > urls.Length - 1)
			{
				mwsProxyIndex = 0;
			}

			proxyClient.Url = urls[mwsProxyIndex];
			return proxyClient;
		}


		public static ReturnType CallWsWithFailover<ReturnType>(ref ProxyType proxy, Func<ReturnType> proxyCall)
		{
			return CallWsWithFailover<ReturnType>(ref proxy, proxyCall, null);
		}

		/// <summary>
		/// The checkResultFailed function is used to check the value returned
		/// to determine if the call actually failed or not. It is intended to
		/// check for the case where a web method returns an error as the returned
		/// value, instead of throwing an exception. With no function passed
		/// all that is checked is whether an Exception was not thrown.
		/// </summary>
		public static ReturnType CallWsWithFailover<ReturnType>(ref ProxyType proxy, Func<ReturnType> proxyCall, Func<ReturnType, bool> checkResultFailed)
		{
			return CallWsWithFailover<ReturnType>(ref proxy, proxyCall, checkResultFailed, null);
		}

		/// <summary>
		/// The proxy is passed by ref so the caller's variable always points at the client whose
		/// Url was last set. proxyCall should call through that variable, so each retry goes to the
		/// new address.
		/// </summary>
		public static ReturnType CallWsWithFailover<ReturnType>(ref ProxyType proxy, Func<ReturnType> proxyCall, Func<ReturnType, bool> checkResultFailed, Action<Exception> customExceptionHandler)
		{
						
			ReturnType result = default(ReturnType);
			// Each call gets its own controller, so its index and retry count are never shared
			// between calls.
			ProxyController<ProxyType> controller = new ProxyController<ProxyType>();
			proxy = controller.GetNewRandomClient();
			bool done = false;
			Exception lastException = null;

			while (!done)
			{
				try
				{
					result = proxyCall();
					// "checkResultFailed" is an optional function passed is when
					// a WebMethod returns an error number instead of throwing an
					// exception, this way the caller can be the one to check the
					// returned result for an error number and say that the result
					// failed and then the next failover proxy will be grabbed and the
					// same call used once again in this same fail-over attempt
					// until the retry max is reached
					if (checkResultFailed != null)
					{
						if (checkResultFailed(result) == false)
						{
							done = true;
						}
					}
					else
					{
						done = true;
					}
				}
				catch (Exception ex)
				{
					lastException = ex;
					// "proxyCall()" threw an exception so will now loop again
					// after getting the next failover proxy.
				}

				if (done == false)
				{
					proxy = controller.GetNextFailoverClient();
					if (proxy == null)
					{
						// proxy == null means that the retry max was reached

						if (lastException != null)
						{
							if (customExceptionHandler != null)
							{
								customExceptionHandler(lastException);
								return result;
							}
							else
							{
								// Assume that if we are here then no proxy could connect, 
								// so probably Internet connection is back down or out of whack.
								string lastmesg = lastException.Message.ToLower();
								// This matches the text of a name-resolution failure, so only that
								// case becomes NoInternetException. Any other exception is
								// rethrown as it is.
								if (lastmesg.Contains("remote name")
									&& lastmesg.Contains("not")
									&& lastmesg.Contains("resolve"))
								{
									throw new NoInternetException();
								}
								throw lastException; // No other idea what the last exception is, so just rethrow as-is.
							}
						}
						// Every try was judged failed without an exception: the last result is returned.
						return result;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Should be called once (but more than once is ok) and only after
		/// Controller has been generated. Registers the very generic type of 'ProxyType'.
		/// with all the URLS for the web service that needs a proxy specific to
		/// every type of web service that is using this Proxy Controller.
		/// </summary>
		public static void RegisterWsUrls(string[] urls) {
			if (ProxyController<ProxyType>.urlsForEachProxyType == null) 
			{
				ProxyController<ProxyType>.urlsForEachProxyType = new Dictionary<Type, string[]>();
			}

			// Registering again replaces the earlier URL list instead of adding to it.
			if (ProxyController<ProxyType>.urlsForEachProxyType.ContainsKey(typeof(ProxyType))) {
				ProxyController<ProxyType>.urlsForEachProxyType[typeof(ProxyType)] = urls;
			} 
			else 
			{
			    ProxyController<ProxyType>.urlsForEachProxyType.Add(typeof(ProxyType), urls);
			}
		}
	}
}
