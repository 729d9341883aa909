/*
 * Holds a process-wide map from variable names to paths and turns an absolute file path into one
 * relative to a directory.
 */
using System;
using System.Collections.Generic;

namespace Jaltavan.Core
{
    public class PathConverter
    {
        /// <summary>
        /// Unknown variables yield an empty string rather than an error.
        /// </summary>
        public static string GetPath(string variable)
        {
            if (keyMap.ContainsKey(variable))
                return keyMap[variable];
            return "";
        }

        public static void SetPath(string variable, string path)
        {
            keyMap[variable] = path;
        }

        static Dictionary<string, string> keyMap = new Dictionary<string, string>();


        /// <summary>
        /// Leading segments are compared case-insensitively; each leftover directory segment
        /// becomes "..", then the file's leftover segments follow. Example with '/': "/a/b/c" and
        /// "/a/b/d/f.txt" share 2 segments, giving "../d/f.txt".
        /// </summary>
        public static string EvaluateRelativePath(string mainDirPath, string absoluteFilePath)
        {
            // Trim drops leading and trailing separators so empty first or last segments don't
            // upset the comparison.
            string[] firstPathParts = mainDirPath.Trim(System.IO.Path.DirectorySeparatorChar).Split(System.IO.Path.DirectorySeparatorChar);
            string[] secondPathParts = absoluteFilePath.Trim(System.IO.Path.DirectorySeparatorChar).Split(System.IO.Path.DirectorySeparatorChar);
            int sameCounter = 0;
            for (int i = 0; i < Math.Min(firstPathParts.Length, secondPathParts.Length); i++)
            {
                if (!firstPathParts[i].ToLower().Equals(secondPathParts[i].ToLower()))
                {
                    break;
                }
                sameCounter++;
            }
            // Paths with no common first segment come back unchanged.
            if (sameCounter == 0)
            {
                return absoluteFilePath;
            }
            string newPath = string.Empty;
            for (int i = sameCounter; i < firstPathParts.Length; i++)
            {
                if (i > sameCounter)
                {
                    newPath += System.IO.Path.DirectorySeparatorChar;
                }
                newPath += "..";
            }
            // A file inside the directory itself gets "." as its base, e.g. "./d/f.txt".
            if (newPath.Length == 0)
            {
                newPath = ".";
            }
            for (int i = sameCounter; i < secondPathParts.Length; i++)
            {
                newPath += System.IO.Path.DirectorySeparatorChar;
                newPath += secondPathParts[i];
            }
            return newPath;
        }
    }
}
