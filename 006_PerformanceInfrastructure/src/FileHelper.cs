/*
 * Thin wrappers over System.IO for folders, copying, moving and path parts. Move is the only one
 * that adds behaviour, creating the destination folder first.
 */
using System.IO;

namespace Performance.Infrastructure
{
    public static class FileHelper
    {
        public static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        public static void Copy(string sourcePath, string destPath)
        {
            // This overload does not overwrite, so an existing destPath makes File.Copy throw
            // IOException.
            File.Copy(sourcePath, destPath);
        }

        /// <summary>
        /// 移动文件，目标文件夹不存在时先创建
        /// </summary>
        public static void Move(string sourcePath, string destPath)
        {
            var directory = Path.GetDirectoryName(destPath);
            // A bare name such as "a.xlsx" has an empty directory part, so no folder is created
            // and the file lands in the current directory.
            if (!string.IsNullOrEmpty(directory))
                CreateDirectory(directory);
            File.Move(sourcePath, destPath);
        }

        public static string GetExtension(string path)
        {
            // The result keeps the leading dot, for example ".xlsx", and is empty when the path
            // has no extension.
            return Path.GetExtension(path);
        }

        public static string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public static string GetFileNameNoExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        public static bool IsExistFile(string path)
        {
            return File.Exists(path);
        }
    }
}
