using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Deployment_Tool.Utils
{
    /// <summary>
    /// Static helper class which takes a filter string (e.g. "Text files (*.txt)|*.txt|All files (*.*)|*.*") and a file name, and answers whether
    /// the file is allowed by the filter.
    /// </summary>
    public static class FileNameHelper
    {
        public static bool FileAllowedByFilter(string strFile, string strFileFilter)
        {
            string[] filterComponents = strFileFilter.Split('|');
            // Filter parts alternate label and pattern, so only the odd indexes hold patterns. For
            // example, "Text (*.txt)|*.txt" gives index 1, "*.txt".
            for (var i = 1; i < filterComponents.GetLength(0); i += 2)
            {
                string[] allowedFileTypes = filterComponents[i].Split(';');
                string extension = Path.GetExtension(strFile).ToLower();
                foreach (var fileFilter in allowedFileTypes)
                {
                    if (fileFilter == "*.*")
                        return true;
                    // The pattern is matched against the lower-cased extension alone, such as
                    // ".txt". "*.txt" gives ^.*[.]txt$, which matches it, but a pattern in
                    // capitals or one naming a whole file never does.
                    Regex rgx = new Regex("^" + fileFilter.Replace(".", "[.]").Replace("*", ".*").Replace("?", ".") + "$");
                    if (rgx.IsMatch(extension))
                        return true;
                }
            }
            return false;
        }
    }
}
