using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TestOrdersAPIv1;

/// <summary>Two calls the converted code makes that .NET Framework 4.8 does not have.</summary>
internal static class NetFxShims
{
	public static string[] Split(this string text, string separator) => text.Split(new[] { separator }, StringSplitOptions.None);

	public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, string requestUri, HttpContent content) =>
		client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content });
}
