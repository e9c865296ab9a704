/*
 * Decodes a type-zero smart card image into sessions and FOSQ questionnaires, then copies the
 * sessions into a therapy record. Create checks the type byte and walks the length-prefixed
 * blocks, handing the CDB block to ReadCDB. Every read goes through ReadSpan, so a short image
 * raises a format error instead of an index error. ToTime turns little-endian Unix seconds into
 * UTC. Convert expects the object that Create returned and copies only sessions, so FOSQs stay on
 * the card.
 */
using System;
using System.Buffers.Binary;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyParsing.SmartCard.Decoders.SmartCardBlocks
{
    /// <summary>
    /// Reads smart card data: the card type (0), then blocks of [id][length, 2 bytes][data]. Block 1
    /// holds sessions of start time (4) and duration in seconds (4); block 2, the CDB, holds FOSQ
    /// records of date (4), answer count (1) and the answers.
    /// </summary>
    public class SmartCardFactory
    {
        private const byte SessionsBlockID = 1;
        private const byte CDBBlockID = 2;
        private const int SessionLength = 8;

        public static SmartCardBase Create(byte[] data)
        {
            // An empty image, or any type byte other than zero, is rejected before any block is
            // read.
            if (data.Length == 0 || data[0] != 0)
            {
                throw new InvalidSmartcardFormatException("Unknown smart card type");
            }

            var card = new SmartCardTypeZero();
            int offset = 1;
            while (offset < data.Length)
            {
                // The header needs three bytes. The length is the two bytes after the id, low byte
                // first, so 10 00 means a 16-byte block.
                ReadOnlySpan<byte> header = ReadSpan(data, offset, 3);
                ReadOnlySpan<byte> block = ReadSpan(data, offset + 3, BinaryPrimitives.ReadUInt16LittleEndian(header.Slice(1)));
                if (header[0] == SessionsBlockID)
                {
                    // Each session is exactly eight bytes, so a 12-byte block throws rather than
                    // dropping the leftover four.
                    if (block.Length % SessionLength != 0)
                    {
                        throw new InvalidSmartcardFormatException("Smart card sessions block of " + block.Length + " bytes");
                    }
                    for (int i = 0; i < block.Length; i += SessionLength)
                    {
                        var session = new TherapySession();
                        session.StartTime = ToTime(block.Slice(i));
                        session.Duration = TimeSpan.FromSeconds(BinaryPrimitives.ReadUInt32LittleEndian(block.Slice(i + 4)));
                        card.Sessions.Add(session);
                    }
                }
                else if (header[0] == CDBBlockID)
                {
                    // A second CDB block replaces the first rather than merging with it.
                    card.CDB = ReadCDB(block);
                }
                else
                {
                    throw new InvalidSmartcardFormatException("Unknown smart card block " + header[0]);
                }
                // Moves past the header and data. A zero-length block still advances by 3, so the
                // loop always ends.
                offset += 3 + block.Length;
            }
            return card;
        }

        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        {
            // Any other download type throws InvalidCastException here. Sessions are added after
            // any already in the record.
            ptd.Sessions.AddRange(((SmartCardBase)ddf).Sessions);
        }

        private static CDB ReadCDB(ReadOnlySpan<byte> block)
        {
            var cdb = new CDB();
            int offset = 0;
            while (offset < block.Length)
            {
                // A record needs five bytes, four of date and one answer count; the count then
                // sizes the answers, so a count of 3 makes an 8-byte record.
                ReadOnlySpan<byte> record = ReadSpan(block, offset, 5);
                var fosq = new PatientQuestionnaire();
                fosq.Date = ToTime(record);
                fosq.Answers = ReadSpan(block, offset + 5, record[4]).ToArray();
                cdb.FOSQs.Add(fosq);
                offset += 5 + fosq.Answers.Length;
            }
            return cdb;
        }

        /// <summary>
        /// The length bytes at offset, or a format error when the data ends before them.
        /// </summary>
        private static ReadOnlySpan<byte> ReadSpan(ReadOnlySpan<byte> data, int offset, int length)
        {
            if (offset + length > data.Length)
            {
                throw new InvalidSmartcardFormatException("Truncated smart card data");
            }
            return data.Slice(offset, length);
        }

        private static DateTime ToTime(ReadOnlySpan<byte> seconds)
        {
            // Reads only the first four bytes of the span, so callers may pass a longer slice.
            return DateTimeOffset.FromUnixTimeSeconds(BinaryPrimitives.ReadUInt32LittleEndian(seconds)).UtcDateTime;
        }
    }
}
