/*
 * Keeps, for each user identified by a confirmation code, the list of uploads left unfinished, and
 * stores every user's record together as one XML list in local storage. Load reads that list into
 * a static field shared by all instances and picks or creates the record matching the current
 * profile's code. Load must run before Save, SaveAll or Synchronize, because they all use that
 * field. Synchronize asks the API for sent and received transfers, reconciles the unfinished
 * uploads against the server, fills the profile's queued, sent and received lists, and then saves.
 */
using AutoMapper;
using Telrino.TBF.ApiClient;
using Telrino.TBF.ApiClient.Models;
using Telrino.TBF.ApiClient.Utilities;
using Telrino.TBF.WinClientWPF.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Telrino.TBF.WinClientWPF
{
    [Serializable]
    [XmlType(TypeName = "UserConfiguration")]
    public class UserConfiguration
    {
        /// <summary>
        /// Name of the single file that holds the records of all users, not just the current one.
        /// </summary>
        private const string TransfersFile = "transfers.xml";

        public Guid ConfirmationCode;

        [NonSerialized]
        private static List<UserConfiguration> _userConfigs;

        public List<IncompleteTransfer> IncompleteTransfers { get; set; }

        /// <summary>
        /// Leaves IncompleteTransfers unset, unlike the other constructor, so only the serializer
        /// should build objects through it.
        /// </summary>
        public UserConfiguration()
        {
        }

        public UserConfiguration(Guid confirmationCode)
        {
            ConfirmationCode = confirmationCode;
            // Starts with an empty list so Synchronize can loop over it without a null check.
            IncompleteTransfers = new List<IncompleteTransfer>();
        }

        public void Synchronize()
        {
            var profile = Profile.Instance;

            var apiWrapper = ApiClientFactory.GetApiWrapper();
            var getSentTransfers = apiWrapper.GetSentTransfers();

            if (getSentTransfers.Success)
            {
                var sentTransfers = getSentTransfers.Response;

                // Key sentTransfers by TransferId
                var serverTransfersById = sentTransfers.ToDictionary(obj => obj.TransferId, obj => obj);

                // Remove duplicate files in IncompleteTransfers
                {
                    // Walks backwards so RemoveAt(i) only shifts entries already visited; going
                    // forwards would skip the entry after each removal.
                    for (int i = IncompleteTransfers.Count - 1; i > -1; i--)
                    {
                        var incomplete = IncompleteTransfers[i];
                        // Maps each file Id to the entry kept for it. The inner loop also runs
                        // backwards, so of two files with the same Id the later one survives.
                        // Files with Guid.Empty are never added, so they are never removed as
                        // duplicates and never matched to server files.
                        var paths = new Dictionary<Guid, IncompleteTransferFile>();
                        for (int j = incomplete.Files.Count - 1; j > -1; j--)
                        {
                            var incompleteFile = incomplete.Files[j];
                            if (paths.ContainsKey(incompleteFile.Id))
                            {
                                incomplete.Files.RemoveAt(j);
                            }
                            else if (incompleteFile.Id != Guid.Empty)
                            {
                                paths.Add(incompleteFile.Id, incompleteFile);
                            }
                        }
                        // Deduplication always keeps one entry per Id, so this only drops
                        // transfers that had no files to begin with.
                        if (incomplete.Files.Count == 0)
                        {
                            IncompleteTransfers.RemoveAt(i);
                        }
                        else
                        {
                            TransferDetailResponse serverTransfer;
                            // A local transfer the server no longer lists at all is dropped in the
                            // else branch below.
                            if (serverTransfersById.TryGetValue(incomplete.Id, out serverTransfer))
                            {
                                if (serverTransfer.TransferStatus == "Available")
                                {
                                    // the upload finished without the client knowing.
                                    IncompleteTransfers.RemoveAt(i);
                                }
                                else
                                {
                                    // Any status other than Available keeps the record, which
                                    // takes the server's status and file details.
                                    incomplete.Status = serverTransfer.TransferStatus;
                                    // A transfer listed without a file list is taken as having no
                                    // files.
                                    if (serverTransfer.Files == null)
                                    {
                                        // This changes the shared response object, so the later
                                        // sent-transfers loop sees an empty list here rather than
                                        // null.
                                        serverTransfer.Files = new List<FileDetailResponse>();
                                    }
                                    foreach (var serverFile in serverTransfer.Files)
                                    {
                                        IncompleteTransferFile incompleteFile;
                                        // Matched files are marked started and take the server's
                                        // metadata. A server file with no local match is only
                                        // logged, and the transfer stays.
                                        if (paths.TryGetValue(serverFile.FileId, out incompleteFile))
                                        {
                                            incompleteFile.IsStarted = true;
                                            incompleteFile.Status = serverFile.FileStatus;
                                            incompleteFile.Name = serverFile.Name;
                                            incompleteFile.Description = serverFile.Description;
                                            incompleteFile.Size = serverFile.Size;
                                        }
                                        else
                                        {
                                            System.Console.WriteLine("*** TRANSFER " + serverTransfer.TransferId +
                                                                     " CANNOT BE COMPLETED. ***");
                                        }
                                    }

                                    // Only an empty string triggers the fallback; a null title is
                                    // left as is. Example: a blank title with files a.txt and
                                    // b.txt becomes "a.txt".
                                    if (serverTransfer.Title == string.Empty)
                                    {
                                        if (serverTransfer.Files.Count > 0)
                                        {
                                            serverTransfer.Title = serverTransfer.Files[0].Name;
                                        }
                                        else
                                        {
                                            serverTransfer.Title = "(empty transfer)";
                                        }
                                    }

                                    // Failed transfers stay in the saved list but are not queued
                                    // for resuming.
                                    if (incomplete.DetailStatus != TransferDetailStatus.Failed)
                                    {
                                        profile.QueuedTransfers.Add(new LocalTransfer(incomplete,
                                                                                      Mapper.Map<ServerTransfer>(
                                                                                          serverTransfer)));
                                    }
                                }
                            }
                            else
                            {
                                IncompleteTransfers.RemoveAt(i);
                            }
                        }
                    }
                }

                // foreach transfer I sent, load into list
                foreach (TransferDetailResponse sentTransfer in sentTransfers)
                {
                    // These are the same objects changed above, so titles may already be filled
                    // and a null file list may already be an empty one.
                    if (sentTransfer.TransferStatus != "Incomplete" && sentTransfer.Files != null)
                    {
                        if (sentTransfer.Title == string.Empty)
                        {
                            if (sentTransfer.Files.Count > 0)
                            {
                                sentTransfer.Title = sentTransfer.Files[0].Name;
                            }
                            else
                            {
                                sentTransfer.Title = "(empty transfer)";
                            }
                        }
                        if (sentTransfer.ExpirationDateTime.HasValue)
                        {
                            // Compared with local time; a transfer past its expiry is listed as
                            // Expired whatever status the server gave.
                            if (sentTransfer.ExpirationDateTime.Value < DateTime.Now)
                            {
                                sentTransfer.TransferStatus = "Expired";
                            }
                        }
                        profile.SentTransfers.Add(Mapper.Map<ServerTransfer>(sentTransfer));
                    }
                }
            }

            // Runs even when the sent-transfers call failed; received transfers get no title or
            // expiry handling.
            var getReceivedTransfers = apiWrapper.GetReceivedTransfers();
            if (getReceivedTransfers.Success)
            {
                var receivedTransfers = getReceivedTransfers.Response;

                // foreach transfer I received, load into list
                foreach (TransferDetailResponse receivedTransfer in receivedTransfers)
                {
                    Profile.Instance.ReceivedTransfers.Add(Mapper.Map<ServerTransfer>(receivedTransfer));
                }
            }

            // Saves even if both API calls failed, keeping the deduplicated and pruned local list.
            Save();
        }

        public void Save()
        {
            bool skipAdd = false;
            // Throws if Load has not yet filled the shared list.
            foreach (UserConfiguration userConfig in _userConfigs)
            {
                // Matches by code, not by instance: if another object with this code is already
                // listed, this one is not added, and the listed object is what gets written.
                if (userConfig.ConfirmationCode == ConfirmationCode)
                {
                    skipAdd = true;
                    break;
                }
            }

            if (!skipAdd)
            {
                _userConfigs.Add(this);
            }

            SaveAll();
        }

        [NonSerialized]
        private static object _lockObject = new Object();

        public static UserConfiguration Load()
        {
            var session = Profile.Instance;
            UserConfiguration currentUserConfig = null;
            using (var localStorage = new LocalStorage())
            {
                if (localStorage.Exists(TransfersFile))
                {
                    string xmlTransfers = localStorage.ReadFromFile(TransfersFile);
                    try
                    {
                        // Deserializes the records of every user; the current one is chosen by the
                        // profile's code, and Find yields null when it is absent, which is handled
                        // further down.
                        _userConfigs = SerializerUtil.DeserializeGenericList<UserConfiguration>(xmlTransfers);
                        currentUserConfig =
                            _userConfigs.Find(ud => ud.ConfirmationCode == session.ConfirmationCode);
                    }
                    catch (Exception)
                    {
                        // An unreadable file is overwritten with an empty list before a fresh
                        // record is made. That record exists only in memory until the next save.
                        _userConfigs = new List<UserConfiguration>();
                        SaveAll();

                        currentUserConfig = new UserConfiguration(session.ConfirmationCode);
                        _userConfigs.Add(currentUserConfig);
                    }
                }
                else
                {
                    // First run: the file is created and given an empty list so later reads can
                    // parse it.
                    localStorage.Create(TransfersFile);

                    _userConfigs = new List<UserConfiguration>();
                    SaveAll();

                    currentUserConfig = new UserConfiguration(session.ConfirmationCode);
                    _userConfigs.Add(currentUserConfig);
                }
            }

            // Covers the deserializer returning null instead of throwing.
            if (_userConfigs == null)
            {
                _userConfigs = new List<UserConfiguration>();
            }

            if (currentUserConfig == null)
            {
                currentUserConfig = new UserConfiguration(session.ConfirmationCode);
                _userConfigs.Add(currentUserConfig);
            }

            return currentUserConfig;
        }

        public static void SaveAll()
        {
            using (var localStorage = new LocalStorage())
            {
                lock (_lockObject)
                {
                    // Writes the whole shared list, replacing the file each time rather than
                    // appending to it.
                    localStorage.WriteToFile(TransfersFile, SerializerUtil.SerializeGenericList<UserConfiguration>(_userConfigs));
                }
            }
        }
    }
}
