/*
 * Tests the API client's helpers: SerializerUtil round-trips results and reads nested lists,
 * SecureUtil encrypts and decrypts secure strings, and ZipHelper zips a folder and refuses a bad
 * compression level.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient.Utilities;
using Xunit;

namespace TelrinoTBF.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void SerializerRoundTripsAResult()
        {
            // The PlanMaxFiles property is written as a MaxFiles element, so XML element names
            // differ from property names.
            string xml = SerializerUtil.SerializeGeneric(new TbfResult<PlanResponse>(new PlanResponse() { PlanName = "Pro", PlanMaxFiles = 7 }));
            Assert.Contains("<MaxFiles>7</MaxFiles>", xml);
            TbfResult<PlanResponse> back = SerializerUtil.DeserializeGeneric<TbfResult<PlanResponse>>(xml);
            // A result built from data carries ErrorCode 200.
            Assert.Equal(200, back.ErrorCode);
            // Data is a list, and the one plan passed in is its first item.
            Assert.Equal("Pro", back.Data[0].PlanName);

            AccountSummaryResponse summary = SerializerUtil.DeserializeGeneric<AccountSummaryResponse>(
                "<AccountSummary><StorageSummaries><StorageSummary><FileCount>3</FileCount></StorageSummary></StorageSummaries></AccountSummary>");
            Assert.Equal(3, summary.StorageSummaries.Single().FileCount);
        }

        [Fact]
        public void SecureStringsEncryptAndDecrypt()
        {
            string encrypted = SecureUtil.EncryptString(SecureUtil.ToSecureString("p@ss"));
            Assert.NotEqual("p@ss", encrypted);
            Assert.Equal("p@ss", SecureUtil.DecryptString(encrypted).ToInsecureString());
            // Input that is not base64 decrypts to an empty secure string rather than throwing.
            Assert.Equal(0, SecureUtil.DecryptString("not base64").Length);
        }

        [Fact]
        public void ZipHelperZipsAFolderAndRefusesABadLevel()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            File.WriteAllText(Path.Combine(folder.FullName, "a.txt"), "alpha");
            Directory.CreateDirectory(Path.Combine(folder.FullName, "sub"));
            File.WriteAllText(Path.Combine(folder.FullName, "sub", "b.txt"), "beta");

            string zipPath = new ZipHelper().ZipDirectory(folder, null, 9);
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                // Two entries for two files, a.txt and sub/b.txt, so the sub folder gets no entry
                // of its own.
                Assert.Equal(2, zip.Count);
            }
            // Level 9 is accepted and level 10 throws the client's own ZipException.
            Assert.Throws<Telrino.TBF.ApiClient.ZipException>(() => new ZipHelper().ZipDirectory(folder, null, 10));
        }
    }
}
