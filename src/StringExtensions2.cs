using System.IO;
using System.IO.Compression;
using System.Text;

public static class StringExtensions2
{
    public static byte[] Zip(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            return output.ToArray();
        }
    }

    /// <summary>
    /// "bundle:asset" gives "bundle"; a name without a colon is its own bundle.
    /// </summary>
    public static string GetBundleName(this string location)
    {
        return location.Split(GameConstants.COLON_CHAR)[0];
    }

    /// <summary>
    /// "bundle:asset" gives "asset"; a name without a colon is its own asset.
    /// </summary>
    public static string GetAssetName(this string location)
    {
        string[] parts = location.Split(GameConstants.COLON_CHAR);
        return parts[parts.Length - 1];
    }
}
