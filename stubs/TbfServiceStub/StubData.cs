// Part of the service stand-in (stubs/): the accounts, locations and client versions it serves,
// read from stubdata.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient.Utilities;

namespace TbfServiceStub
{
    [XmlType(TypeName = "Account")]
    public class StubAccount
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public Guid ConfirmationCode { get; set; }
        public PlanResponse Plan { get; set; }
        public UploadSettingsResponse UploadSettings { get; set; }
    }

    [XmlRoot("StubData")]
    public class StubData
    {
        public List<StubAccount> Accounts { get; set; }
        public List<LocationResponse> Locations { get; set; }
        public string WindowsClientVersion { get; set; }
        public string CliClientVersion { get; set; }
        /// <summary>
        /// Part size and parallel parts handed out with S3 settings.
        /// </summary>
        public int S3ChunkSize { get; set; }
        public int S3ConcurrentUploads { get; set; }

        public static StubData Load(string path)
        {
            return SerializerUtil.DeserializeGeneric<StubData>(File.ReadAllText(path));
        }
    }
}
