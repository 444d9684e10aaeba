/*
 * Copies a stream in fixed chunks and reports the running byte total after each write.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;


namespace Shogidokoro {
	/// <summary>
	/// Streamの拡張メソッドを定義するクラス
	/// </summary>
	public static class StreamExtensions {
		/// <summary>
		/// ストリームをコピーする
		/// </summary>
		public static async Task CopyToAsync(this Stream source, Stream destination, IProgress<long> progress = null, CancellationToken cancellationToken = default(CancellationToken)) {
			// The buffer is 131072 bytes. The loop ends when ReadAsync returns 0, and
			// ConfigureAwait(false) keeps the continuations off the caller's context.
			var buffer = new byte[0x20000];
			long totalBytesRead = 0;
			int bytesRead;
			while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0) {
				await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
				totalBytesRead += bytesRead;
				progress?.Report(totalBytesRead);
			}
		}
	}
}
