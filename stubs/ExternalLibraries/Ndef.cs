// Stand-in for the NdefLibrary NDEF classes, written from the program's callers: a message as
// a list of records, and the NFC Forum well-known text record (type "T") in its real format.
using System;
using System.Collections.Generic;
using System.Text;

namespace NdefLibrary.Ndef
{
    /// <summary>
    /// Type name format of a record (the TNF field of the NDEF record header).
    /// </summary>
    public enum TypeNameFormatType : byte
    {
        Empty = 0x00,
        NfcRtd = 0x01
    }

    /// <summary>
    /// An NDEF message: the records in the order they are stored on a tag.
    /// </summary>
    public class NdefMessage : List<NdefRecord>
    {
    }

    /// <summary>
    /// A raw NDEF record: type name format, type and payload.
    /// </summary>
    public class NdefRecord
    {
        #region "Constructors"
        public NdefRecord()
        {
            TypeNameFormat = TypeNameFormatType.Empty;
            Type = new byte[0];
            Payload = new byte[0];
        }

        /// <summary>
        /// Copies the header fields and the payload of another record.
        /// </summary>
        public NdefRecord(NdefRecord other)
        {
            TypeNameFormat = other.TypeNameFormat;
            Type = (byte[])other.Type.Clone();
            Payload = (byte[])other.Payload.Clone();
        }
        #endregion "Constructors"

        #region "Properties"
        public TypeNameFormatType TypeNameFormat { get; set; }

        public byte[] Type { get; set; }

        public byte[] Payload { get; set; }
        #endregion "Properties"

        #region "Public methods"
        /// <summary>
        /// Returns the specialized record class that can read this record: NdefTextRecord for a
        /// well-known "T" record, otherwise NdefRecord. Only the text record is known here, so
        /// checkForSubtypes changes nothing.
        /// </summary>
        public Type CheckSpecializedType(bool checkForSubtypes)
        {
            if (TypeNameFormat == TypeNameFormatType.NfcRtd && Type != null && Type.Length == 1 && Type[0] == (byte)'T')
            {
                return typeof(NdefTextRecord);
            }
            return typeof(NdefRecord);
        }
        #endregion "Public methods"
    }

    /// <summary>
    /// Well-known text record. Payload: a status byte (bit 7 set for UTF-16, low 6 bits the
    /// length of the language code), the ASCII language code, then the text.
    /// </summary>
    public class NdefTextRecord : NdefRecord
    {
        #region "Fields"
        private const string DefaultLanguageCode = "en";
        #endregion "Fields"

        #region "Constructors"
        /// <summary>
        /// Creates an empty well-known "T" record.
        /// </summary>
        public NdefTextRecord()
        {
            TypeNameFormat = TypeNameFormatType.NfcRtd;
            Type = new[] { (byte)'T' };
        }

        public NdefTextRecord(NdefRecord other)
            : base(other)
        {
        }
        #endregion "Constructors"

        #region "Properties"
        public string Text
        {
            get
            {
                if (Payload.Length == 0)
                {
                    return string.Empty;
                }
                int languageLength = Payload[0] & 0x3F;
                Encoding encoding = (Payload[0] & 0x80) != 0 ? Encoding.BigEndianUnicode : Encoding.UTF8;
                return encoding.GetString(Payload, 1 + languageLength, Payload.Length - 1 - languageLength);
            }
            set
            {
                // The text is always written as UTF-8; a language code already in the payload is kept.
                string languageCode = Payload.Length == 0
                    ? DefaultLanguageCode
                    : Encoding.ASCII.GetString(Payload, 1, Payload[0] & 0x3F);
                byte[] language = Encoding.ASCII.GetBytes(languageCode);
                byte[] text = Encoding.UTF8.GetBytes(value ?? string.Empty);

                byte[] payload = new byte[1 + language.Length + text.Length];
                payload[0] = (byte)language.Length;
                Buffer.BlockCopy(language, 0, payload, 1, language.Length);
                Buffer.BlockCopy(text, 0, payload, 1 + language.Length, text.Length);
                Payload = payload;
            }
        }
        #endregion "Properties"
    }
}
