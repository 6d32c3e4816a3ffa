using System;
using System.ComponentModel;
using System.IO;

namespace Telrino.TBF.WinClientWPF
{
    public static class Utils
    {
        /// <summary>
        /// The user's Downloads folder.
        /// </summary>
        public static string GetDownloadsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        /// <summary>
        /// The text of the value's [Description] attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription<T>(T value)
        {
            var field = typeof(T).GetField(value.ToString());
            var attributes = field != null ? (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false) : new DescriptionAttribute[0];
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
