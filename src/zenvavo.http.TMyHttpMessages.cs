/*
 * HttpContent extensions that save a response body to a file or read it as bytes. Both file
 * writers follow the same rules: the path is made absolute, an existing file raises
 * InvalidOperationException unless overwrite is true, FileMode.Create truncates the file, and
 * FileShare.None keeps other openers out during the copy.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenvavo.Http
{
    public static class HttpContentExtensions
    {
        /// <summary>
        /// The returned task closes the file when the copy ends, and fails where the copy failed.
        /// </summary>
        public static Task ReadAsFileAsyncGLYUCHNOEUG(this HttpContent content, string filename, bool overwrite)
        {
            // The existence check and the file opening run before the task is returned, so their
            // failures are thrown from the call itself rather than through the task.
            string pathname = Path.GetFullPath(filename);
            if (!overwrite && File.Exists(filename))
            {
                throw new InvalidOperationException(string.Format("File {0} already exists.", pathname));
            }

            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(pathname, FileMode.Create, FileAccess.Write, FileShare.None);
                return content.CopyToAsync(fileStream).ContinueWith(
                    (copyTask) =>
                    {
                        fileStream.Close();
                        copyTask.GetAwaiter().GetResult();
                    });
            }
            catch (Exception)
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }

                throw;
            }
        }
        /// <summary>
        /// A failure opening or writing the file is thrown to the caller.
        /// </summary>
        public static async Task ReadAsFileAsync(this HttpContent content, string filename, bool overwrite)
        {
            // Because the method is async, even the already-exists exception comes back as a
            // faulted task and is seen only when the caller awaits it.
            string pathname = Path.GetFullPath(filename);
            if (!overwrite && File.Exists(filename))
            {
                throw new InvalidOperationException(string.Format("File {0} already exists.", pathname));
            }

            try
            {
                using FileStream fileStream = new FileStream(pathname, FileMode.Create, FileAccess.Write, FileShare.None);
                // The using declaration closes the file whether the copy completes or throws.
                await content.CopyToAsync(fileStream);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Возвращает byte[] или пустой массив
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static async Task<byte[]> ReadAsBytesAsync(this HttpContent content)
        {
            // Any exception while reading becomes an empty array, so to the caller an empty body
            // and a failed read look the same.
            byte[] result;
            try
            {
                result = await content.ReadAsByteArrayAsync();
            }
            catch (Exception)
            {
                result = Array.Empty<byte>();
            }
            return result;
        }
    }
}
