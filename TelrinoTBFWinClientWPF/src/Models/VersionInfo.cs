/*
 * Plain data holder whose public fields describe one released version: version strings, release
 * date, download URL, size, notes, channel, and optional required-update and decommissioned flags.
 */
using System;

namespace Telrino.TBF.WinClientWPF.Models
{
    public class VersionInfo
    {
        public string Title;

        public string ReleaseNotesLink;

        public string ShortVersionString;

        public string Version;

        public DateTime ReleaseDate;

        public string Url;

        public long Size;

        public string Type;

        public string ReleaseNotes;

        public string Channel;

        public bool? RequiredUpdate;

        public bool? Decommissioned;
    }
}
