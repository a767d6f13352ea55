/*
 * Keeps a most-recently-opened list of files, each recorded with name, full path and opening time,
 * and persists it as XML. AddFile turns a re-opened path into a fresh entry and drops the oldest
 * entries beyond maxCount. The getters pick entries by OpenFileDate rather than by list position.
 * Load replaces the list from a file and Save writes it back, and both return an exception instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EH.Opc.Toolbox.Serialization;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Gateway
{
    #region LastOpenedFile

    [Serializable]
    public class LastOpenedFile
    {
        /// <summary>
        /// File name without its directory, taken from the path in AddFile.
        /// </summary>
        public string Name { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Set to DateTime.Now when the entry is added; all ordering in the list uses this value.
        /// </summary>
        public DateTime OpenFileDate { get; set; }

        #region Constructor(s)

        public LastOpenedFile() {}

        #endregion
    }

    #endregion

    #region LastOpenedFileList

    [Serializable]
    public class LastOpenedFileList
    {
        /// <summary>
        /// Public field holding the entries; Load replaces it and Save writes it out.
        /// </summary>
        public List<LastOpenedFile> lastOpenedFileList = new List<LastOpenedFile>();

        /// <summary>
        /// Upper bound on entries enforced by AddFile; it is 0 when the parameterless constructor
        /// is used.
        /// </summary>
        private readonly int maxCount;

        #region Constructor(s)

        public LastOpenedFileList() {}

        public LastOpenedFileList(int maxCount) : this()
        {
            this.maxCount = maxCount;
        }

        public LastOpenedFileList(int maxCount, string configurationPath) : this(maxCount)
        {
            // maxCount is set before loading, but a loaded list longer than it is only trimmed by
            // the next AddFile.
            this.Load(configurationPath);
        }

        #endregion

        #region Method(s)

        public void AddFile(string lastOpendFileName)
        {
            if (!string.IsNullOrEmpty(lastOpendFileName))
            {
                // Paths are compared with ordinal string equality, so paths differing only in case
                // count as different files.
                List<LastOpenedFile> alreadyExistingFileList = lastOpenedFileList.FindAll(f => f.Path == lastOpendFileName);

                if (alreadyExistingFileList.Count > 0)
                {
                    // remove all with the same path
                    lastOpenedFileList.RemoveAll(f => f.Path == lastOpendFileName);
                }

                lastOpenedFileList.Add(new LastOpenedFile { Path = lastOpendFileName, Name = Path.GetFileName(lastOpendFileName), OpenFileDate = DateTime.Now });

                // array contains too many elements -> remove the oldest
                while (lastOpenedFileList.Count > this.maxCount)
                {
                    // Example: with maxCount 3 and A, B, C opened in that order, adding D gives
                    // four entries; sorted newest first they are D, C, B, A, and ElementAt(3)
                    // removes A.
                    lastOpenedFileList.Remove(
                        lastOpenedFileList.ToList().OrderByDescending(x => x.OpenFileDate).ElementAt(lastOpenedFileList.Count - 1));
                }
            }
        }

        public Exception Load(string configurationPath)
        {
            try
            {
                Exception ex;
                // A result that is null or not a List<LastOpenedFile> becomes an empty list, and
                // the deserializer's out exception is what the caller receives.
                this.lastOpenedFileList = XmlSerialization.XmlDeserializeObject(configurationPath, typeof (List<LastOpenedFile>), out ex, false) as List<LastOpenedFile> ??
                                          new List<LastOpenedFile>();

                return ex;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        public Exception Save(string configurationPath)
        {
            try
            {
                XmlSerialization.XmlSerializeObject(configurationPath, lastOpenedFileList);
            }
            catch (Exception e)
            {
                return e;
            }

            // null signals a successful save.
            return null;
        }

        public string GetLastFileName()
        {
            if (lastOpenedFileList != null && lastOpenedFileList.Count > 0)
            {
                // Ascending order puts the newest entry last, so this returns the most recently
                // opened name; an empty list yields String.Empty.
                return lastOpenedFileList.ToList().OrderBy(x => x.OpenFileDate).ElementAt(lastOpenedFileList.Count - 1).Name;
            }

            return String.Empty;
        }

        public string GetLastFilePath()
        {
            if (lastOpenedFileList != null && lastOpenedFileList.Count > 0)
            {
                return lastOpenedFileList.ToList().OrderBy(x => x.OpenFileDate).ElementAt(lastOpenedFileList.Count - 1).Path;
            }

            return String.Empty;
        }

        public List<LastOpenedFile> GetLastFileListSortedByDescending()
        {
            // Returns a new sorted list, newest first; changing it does not change the stored
            // entries.
            return lastOpenedFileList.OrderByDescending(x => x.OpenFileDate).ToList();
        }

        #endregion
    }

    #endregion
}
