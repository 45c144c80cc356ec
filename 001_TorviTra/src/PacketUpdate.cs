/*
 * Update packet that carries a whole file. The payload is an 8-byte struct holding the file
 * length, followed by the raw file bytes. On send, ConvertToPacket reads InputFilename into the
 * packet. On receive, ReadFromPacket checks that the remaining bytes match the stated length,
 * writes them to a fixed path when running on the device, and records success in Saved. The
 * database methods all throw, so the packet is never stored as a record; the update handler
 * reports Saved in its place.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace TorviTra
{
    /// <summary>
    /// Structure for holding the update packet message
    /// </summary>
    public sealed class PacketUpdate : PacketHeader, IPacket
    {
        #region structures

        /// <summary>
        /// Four bytes of file length followed by four padding bytes, giving 8 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 8)]
        private struct DataStruct
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.I4)]
            public int fileLength;

            [FieldOffset(4)]
            [MarshalAs(UnmanagedType.U4)]
            public uint padding4;
        }
        #endregion

        #region Members
        DataStruct _data;
        /// <summary>
        /// An empty string means there is no file to send, and the packet then carries a length of
        /// zero.
        /// </summary>
        string _inputFilename = "";
        /// <summary>
        /// Set only by ReadFromPacket; stays false until a packet has been received and accepted.
        /// </summary>
        bool _saved = false;
        /// <summary>
        /// Fixed destination; File.Create replaces any existing file, so each accepted update
        /// overwrites the previous one.
        /// </summary>
        const string _outputFilename = @"\SD Card\QUAVIRA_FirmwareX.X.upd";
        #endregion

        #region Constructor

        public PacketUpdate()
            : base(PacketType.Update)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Input filename... the upd file that will be loaded.
        /// </summary>
        public string InputFilename
        {
            get
            {
                return _inputFilename;
            }
            set
            {
                _inputFilename = value;
            }
        }

        /// <summary>
        /// Updated Saved File Status
        /// </summary>
        public bool Saved
        {
            get
            {
                return _saved;
            }
            set
            {
                _saved = value;
            }
        }

        public int FileLength
        {
            get
            {
                return _data.fileLength;
            }
            set
            {
                _data.fileLength = value;
            }
        }
        #endregion

        #region Packet Functions

        /// <summary>
        /// Converts the packet into a byte array.
        /// </summary>
        /// <returns>Packet as a byte array.</returns>
        public override byte[] ConvertToPacket()
        {
            byte[] headerBytes = base.ConvertToPacket();
            byte[] fileBytes;
            byte[] updData;
            if (_inputFilename != "")
            {
                using (FileStream fileReader = File.OpenRead(_inputFilename))
                {
                    // The file's size is stored in the payload before the struct is serialised, so
                    // the length field always describes the bytes that follow it.
                    _data.fileLength = (int)fileReader.Length;
                    fileBytes = new byte[fileReader.Length];
                    fileReader.Read(fileBytes, 0, _data.fileLength);
                }
            }
            else
            {
                fileBytes = new byte[0];
                _data.fileLength = 0;
            }
            updData = ByteArrayConverter.RawSerialize(_data);
            // The total size is header + 8 + file size; for example, a 1000-byte file gives header
            // + 1008 bytes.
            byte[] packet = new byte[headerBytes.Length +
                updData.Length + fileBytes.Length];

            headerBytes.CopyTo(packet, 0);
            updData.CopyTo(packet, headerBytes.Length);
            fileBytes.CopyTo(packet, headerBytes.Length + updData.Length);
            return packet;
        }

        /// <summary>
        /// Converts the packet byte array into it's constituant parts.
        /// </summary>
        /// <param name="packet">Packet as a byte array.</param>
        /// <param name="offset">Offset into the packet.</param>
        public override void ReadFromPacket(byte[] packet, ref int offset)
        {
            // packet header
            base.ReadFromPacket(packet, ref offset);
            // packet data
            object dataObject = ByteArrayConverter.RawDeserialize(packet, offset,
                _data.GetType());
            _data = (DataStruct)dataObject;
            offset += Marshal.SizeOf(typeof(DataStruct));
            try
            {
                // Every byte after the 8-byte struct must be file data. For example, 1000
                // remaining bytes are accepted only if fileLength is 1000; any mismatch sets Saved
                // to false without writing anything.
                if (packet.Length - offset != _data.fileLength)
                {
                    throw new Exception("File length doesn't match packet length");
                }
                // only save if running on QUAVIRA
                if (QUAVIRAInfo.IsQUAVIRA)
                {
                    // The file bytes are copied straight from the packet buffer at the current
                    // offset.
                    using (FileStream fileWriter = File.Create(_outputFilename))
                    {
                        fileWriter.Write(packet, offset, _data.fileLength);
                    }
                }
                // Off the device, Saved becomes true once the length check passes, even though
                // nothing is written.
                _saved = true;
            }
            catch
            {
                // Exceptions from the length check or the file write are swallowed; the only sign
                // of failure is Saved being false. The offset has by then moved past the 8-byte
                // struct but not past the file bytes.
                _saved = false;
            }
        }


        #endregion

        #region Database Functions

        /// <summary>
        /// Fills the packet object with data from the sqlite record.
        /// Note, this only reads the data elements, not header properties.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadFromDataReader(SQLiteDataReader reader)
        {
            // Update packets have no table, so this and the other database methods below always
            // throw.
            throw (new Exception("Function not implemented."));
        }

        public override SQLiteCommand GetInsertCommand()
        {
            throw (new Exception("Function not implemented."));
        }

        public override SQLiteCommand GetUpdateCommand()
        {
            throw (new Exception("Function not implemented."));
        }

        public override string GetTableName()
        {
            throw (new Exception("Function not implemented."));
        }

        #endregion
    }
}
