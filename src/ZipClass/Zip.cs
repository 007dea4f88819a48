/*
 * Thin wrapper over ZipFile that unpacks an archive into a directory.
 */
using System.IO.Compression;

namespace ZipClass
{
    public class Zip
    {
        /// <summary>
        /// 将压缩包解压到指定目录
        /// </summary>
        /// <param name="zipFile">压缩包路径</param>
        /// <param name="targetDir">解压目录</param>
        public static void UnZip(string zipFile, string targetDir)
        {
            // The target directory is created if it is missing.
            ZipFile.ExtractToDirectory(zipFile, targetDir);
        }
    }
}
