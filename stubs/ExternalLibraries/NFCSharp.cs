// Stand-in for the NFCSharp smart-card NFC reader library, written from the program's callers.
// No reader can be attached here, so it offers one simulated reader whose simulated tag keeps
// what was written in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;
using NdefLibrary.Ndef;

namespace NFCSharp
{
    /// <summary>
    /// Entry point: Init finds the readers, Release drops them.
    /// </summary>
    public static class NFCHandler
    {
        #region "Fields"
        private static List<NFCReader> _readers;
        #endregion "Fields"

        #region "Properties"
        /// <summary>
        /// The attached readers; null before Init and after Release.
        /// </summary>
        public static IEnumerable<NFCReader> Readers
        {
            get { return _readers; }
        }
        #endregion "Properties"

        #region "Public methods"
        public static void Init()
        {
            _readers = new List<NFCReader> { new NFCReader("Simulated NFC Reader") };
        }

        public static void Release()
        {
            _readers = null;
        }
        #endregion "Public methods"
    }

    /// <summary>
    /// A smart-card reader. The simulated one always has a tag present.
    /// </summary>
    public class NFCReader
    {
        public NFCReader(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Connects to the tag on the reader; a real reader returns null when no tag is present.
        /// </summary>
        public NFCTag Connect()
        {
            return new NFCTag();
        }
    }

    /// <summary>
    /// Connection to the simulated tag. Its content is shared by all connections, so a write
    /// and a later read in the same run meet.
    /// </summary>
    public class NFCTag : IDisposable
    {
        #region "Fields"
        private static List<NdefRecord> _storedRecords = new List<NdefRecord>();
        #endregion "Fields"

        #region "Public methods"
        /// <summary>
        /// Replaces the tag content with copies of the message's records.
        /// </summary>
        public void NDEFWrite(NdefMessage message)
        {
            _storedRecords = message.Select(x => new NdefRecord(x)).ToList();
        }

        /// <summary>
        /// Reads the tag content back as plain records, as a tag read would return them.
        /// </summary>
        public NdefMessage NDEFRead()
        {
            NdefMessage message = new NdefMessage();
            message.AddRange(_storedRecords.Select(x => new NdefRecord(x)));
            return message;
        }

        public void Dispose()
        {
        }
        #endregion "Public methods"
    }
}
