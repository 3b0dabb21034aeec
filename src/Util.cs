using System.IO;
using System.Security.Cryptography;

public class Util {

	/// <summary>
	/// The MD5 of the file's bytes as 32 lower-case hex digits.
	/// </summary>
	public static string GetFileMD5(string path) {
		return System.Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(path)));
	}
}
