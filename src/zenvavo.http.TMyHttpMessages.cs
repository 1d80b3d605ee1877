using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace zenvavo.Http
{
    public static class HttpContentExtensions
    {
        /// <summary>
        /// This variant disposes the stream when the using block exits, before the returned copy
        /// task finishes.
        /// </summary>
        public static Task ReadAsFileAsyncGLYUCHNOEUG(this HttpContent content, string filename, bool overwrite)
        {
            string pathname = Path.GetFullPath(filename);
            if (!overwrite && File.Exists(filename))
            {
                throw new InvalidOperationException(string.Format("File {0} already exists.", pathname));
            }

            FileStream fileStream = null;
            try
            {
                using (fileStream = new FileStream(pathname, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    return content.CopyToAsync(fileStream).ContinueWith(
                        (copyTask) =>
                        {
                            fileStream.Close();
                        });
                }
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
        /// Any failure opening or writing the file is swallowed, so callers learn of it only by
        /// checking whether the file exists.
        /// </summary>
        public static async Task ReadAsFileAsync(this HttpContent content, string filename, bool overwrite)
        {
            string pathname = Path.GetFullPath(filename);
            if (!overwrite && File.Exists(filename))
            {
                throw new InvalidOperationException(string.Format("File {0} already exists.", pathname));
            }

            try
            {
                using FileStream fileStream = new FileStream(pathname, FileMode.Create, FileAccess.Write, FileShare.None);
                await content.CopyToAsync(fileStream);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Возвращает byte[] или пустой массив
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static async Task<byte[]> ReadAsBytesAsync(this HttpContent content)
        {
            // Returns an empty array instead of throwing when the body cannot be read.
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
