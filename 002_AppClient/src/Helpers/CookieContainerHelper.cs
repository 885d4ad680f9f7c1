/*
 * Holds one cookie container in a static field shared across the app.
 */
using System.Net;

namespace AppClient.Helpers
{
	public class CookieContainerHelper
	{
		public CookieContainerHelper()
		{
		}
		public static CookieContainer CookieJar = new CookieContainer();
	}
}
