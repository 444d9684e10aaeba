/*
 * Streams an HTTP response body into a destination stream and reports the fraction downloaded. It
 * builds that fraction from the byte counts that StreamExtensions.CopyToAsync reports.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;


namespace Shogidokoro {
	/// <summary>
	/// HttpClientの拡張メソッドのクラス
	/// </summary>
	public static class HttpClientExtensions {
		/// <summary>
		/// ファイルをダウンロードする
		/// </summary>
		public static async Task<bool> DownloadAsync(this HttpClient client, string requestUri, System.IO.Stream destination, IProgress<float> progress = null, CancellationToken cancellationToken = default(CancellationToken)) {
			// ResponseHeadersRead returns once the headers arrive, so the body is streamed rather
			// than buffered in memory. Any status other than 200 returns false.
			using (var response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead)) {
				var contentLength = response.Content.Headers.ContentLength;
				if (response.StatusCode != HttpStatusCode.OK) {
					return false;
				}
				using (var download = await response.Content.ReadAsStreamAsync()) {
					if ((progress == null) || (!contentLength.HasValue)) {
						await download.CopyToAsync(destination);
					}
					else {
						// The ratio is bytes copied divided by Content-Length, so 65536 of 262144
						// bytes reports 0.25. With no length header, or no progress sink, the copy
						// runs without any progress reports.
						var relativeProgress = new Progress<long>(totalBytes => progress.Report((float)totalBytes / contentLength.Value));
						await download.CopyToAsync(destination, relativeProgress, cancellationToken);
					}
				}
			}
			return true;
		}
	}
}
