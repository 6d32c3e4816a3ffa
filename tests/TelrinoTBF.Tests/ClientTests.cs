/*
 * Tests the client's own classes with no service running. The first test saves an incomplete
 * transfer through UserConfiguration and loads it back. The second resets the shared Profile, and
 * the third stages a file in LocalStorage, moves it and removes it. The last zips a folder into a
 * stream with ZipHandler. The first two tests share Profile.Instance, which stays alive for the
 * whole test run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Telrino.TBF.WinClientWPF;
using Telrino.TBF.WinClientWPF.Models;
using Telrino.TBF.WinClientWPF.Util;
using Xunit;

namespace TelrinoTBF.Tests
{
    /// <summary>
    /// The client's classes whose jobs run under Mono: none that reads the settings, whose
    /// WindowState is WPF's type.
    /// </summary>
    public class ClientTests
    {
        [Fact]
        public void UserConfigurationSavesAndLoadsTheIncompleteTransfers()
        {
            // Profile.Instance is shared by every test in the process, so a code is set here
            // before Load rather than left to whatever another test put there.
            Profile.Instance.ConfirmationCode = Guid.NewGuid();
            Guid id = Guid.NewGuid();
            UserConfiguration config = UserConfiguration.Load();
            // The transfer gets no size of its own; the assert below shows it is summed from its
            // files, so one file of 5 bytes gives 5.
            config.IncompleteTransfers.Add(new IncompleteTransfer(id, new List<IncompleteTransferFile>() { new IncompleteTransferFile() { Name = "a.bin", Size = 5 } }));
            config.Save();

            // The saved configuration may hold transfers from other runs, so the one added here is
            // picked out by its id.
            IncompleteTransfer loaded = UserConfiguration.Load().IncompleteTransfers.Single(t => t.Id == id);
            Assert.Equal(5, loaded.Size);
            // TypeStorage was never set on the file, so this checks that its default value,
            // FileLocation.Path, survives the save and load.
            Assert.Equal(FileLocation.Path, loaded.Files[0].TypeStorage);
        }

        [Fact]
        public void LogoutLeavesAnEmptyConfigurationForTheTaskbarTimer()
        {
            Profile.Instance.Init();
            // Init leaves Data with no incomplete transfers, even when an earlier test saved one.
            Assert.Empty(Profile.Instance.Data.IncompleteTransfers);
        }

        [Fact]
        public void LocalStorageMovesAStagedFileIntoItsTransfer()
        {
            using (LocalStorage storage = new LocalStorage())
            {
                Guid id = Guid.NewGuid();
                // The Guid.Empty directory is the staging area; MoveTransferFile later takes the
                // file from there into the transfer's own directory under the same name.
                storage.MakeDirectory(Guid.Empty);
                using (FileStream stream = storage.GetStream(Guid.Empty, id + ".zip"))
                {
                    stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
                // The stream is closed by its using block before this move, so the file is not
                // held open.
                storage.MoveTransferFile(id, id + ".zip");
                Assert.Equal(3, storage.GetFileLength(id, id + ".zip"));
                Assert.Equal(new byte[] { 1, 2, 3 }, storage.IsoReadByteArrayFromFile(id, id + ".zip"));

                storage.RemoveTransferFiles(id);
                // RemoveTransferFiles deletes the whole directory for the id, not just the file.
                Assert.False(storage.IsoDirectoryExists(id));
            }
        }

        [Fact]
        public void ZipHandlerZipsAFolderIntoTheStream()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            File.WriteAllText(Path.Combine(folder.FullName, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder.FullName, "b.txt"), "beta");
            IncompleteTransferFile file = new IncompleteTransferFile() { Path = folder.FullName, Calculating = true };
            MemoryStream stream = new MemoryStream();

            // Start finishes its work before it returns, since PercentComplete is read on the very
            // next line.
            new ZipHandler("docs", file, stream).Start();

            Assert.Equal(100, file.PercentComplete);
            // The stream must be rewound to the start before ZipFile can read what was written.
            stream.Position = 0;
            using (ZipFile zip = ZipFile.Read(stream))
            {
                // Entries sit under the name passed to the constructor ("docs/"), not under the
                // temp folder's random name.
                Assert.Contains(zip.Entries, e => e.FileName == "docs/a.txt");
                Assert.Contains(zip.Entries, e => e.FileName == "docs/b.txt");
            }
        }
    }
}
