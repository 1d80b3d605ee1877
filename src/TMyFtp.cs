/*
 * Downloads an FTP file into a memory stream. Login and password can be written into the URL
 * before '@'; they are split out and passed to WebClient as credentials.
 */
using System;
using System.IO;
using System.Net;

namespace zenvavo.Http;
public class TMyFtp
{
	/// <summary>
	/// Загружает поток со строкой в пямять.
	/// У полученного потока позиция находится в начале.
	/// Готова к следующему чтению.
	/// </summary>
	/// <param name="ftpPath">ftp://127.0.0.2/files/demo.txt</param>
	/// <returns></returns>
	public static Stream DownloadFile(string ftpPath)
	{
		Stream retValue = null;

		string strLogin = string.Empty;
		string strPassword = string.Empty;

		// Credentials are parsed only when the path contains '@'. Otherwise the initial login and
		// password are sent.
		if (ftpPath.Contains('@'))
		{
			var ftpPathLogin = MyLibReplacementForHttp.CopyUntil(ftpPath, "@");
			ftpPathLogin = MyLibReplacementForHttp.CopyFromIfStartsWith(ftpPathLogin ?? "", "ftp://");

			if (ftpPathLogin?.Contains(':') == true)
			{
				strPassword = MyLibReplacementForHttp.CopyFrom(ftpPathLogin, ":");
				strLogin = MyLibReplacementForHttp.CopyUntil(ftpPathLogin, ":");
			}
			else
			{
				strLogin = ftpPathLogin;
			}

			ftpPath = "ftp://" + MyLibReplacementForHttp.CopyFrom(ftpPath, "@");
		}

		using (WebClient client = new WebClient())
		{
			client.Credentials = new NetworkCredential(strLogin, strPassword);

			// Any download error is caught and leaves retValue null, so callers must check for
			// null.
			try
			{
				retValue = new MemoryStream(client.DownloadData(ftpPath));
				retValue.Position = 0;
			}
			catch
			{
			}
		}

		return retValue;
	}
}
