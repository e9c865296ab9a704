/*
 * Builds the byte arrays that the parsing tests feed to the UDF parser: data packets with a summed
 * header and a CRC over the rest, session packets, set-config-encoded responses with a swapped
 * message type, NUL-separated modem settings, and joins of these. The helpers keep no state, so
 * tests can build and mutate copies freely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Encore.Utilities;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace TherapyParsing.Tests
{
    /// <summary>
    /// Builds UDF packets in the layouts of DESIGN.md.
    /// </summary>
    internal static class TestData
    {
        internal static readonly DateTime Night = new DateTime(2026, 11, 2, 22, 0, 0, DateTimeKind.Utc);

        internal static uint Seconds(DateTime time)
        {
            return (uint)(time - DateTime.UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// A data packet: 16-byte header, 9-byte data format header, payload, CRC16.
        /// </summary>
        internal static byte[] DataPacket(EncorePacket type, DateTime time, params byte[] payload)
        {
            var bytes = new ByteManipulator(true);
            var packet = new List<byte> { 2 };
            // The length field counts the whole packet: 16 header + 9 format header + payload + 2
            // CRC, so a 4-byte session payload gives 31.
            packet.AddRange(bytes.UintToTwoByte((uint)(27 + payload.Length)));
            packet.AddRange(new byte[] { 0, 4, 0, 4, 0, 0, 0, 0 });
            packet.AddRange(bytes.UintToFourByte(Seconds(time)));
            // Byte 15 is a checksum of the 15 bytes written before it, completing the 16-byte
            // header.
            packet.Add(Checksum.Sum(packet));
            packet.Add((byte)type);
            packet.AddRange(bytes.UintToFourByte(Seconds(time)));
            packet.AddRange(bytes.UintToFourByte((uint)payload.Length));
            packet.AddRange(payload);
            // The CRC16 covers everything after the header, from the type byte through the
            // payload.
            packet.AddRange(bytes.UintToTwoByte(Checksum.CRC16(packet, 16, packet.Count - 16)));
            return packet.ToArray();
        }

        internal static byte[] Session(DateTime start, uint seconds)
        {
            return DataPacket(EncorePacket.TherapySession, start, new ByteManipulator(true).UintToFourByte(seconds));
        }

        /// <summary>
        /// A config response of the given message type, written by the set-config encoder and
        /// given the response's message type.
        /// </summary>
        internal static byte[] ConfigResponse(byte version, byte messageType, byte configId, params byte[] data)
        {
            List<byte> packet;
            Assert.True(DataEncodeDecode.EncodeSetConfigRequest(version, 1, 0, configId, data.ToList(), out packet));
            // Byte 3 takes the response's message type; byte 6 is then recomputed so the header
            // checksum matches the edited bytes.
            packet[3] = messageType;
            packet[6] = Checksum.Sum(packet, 6);
            return packet.ToArray();
        }

        internal static byte[] ModemSettings(string apn, string user, string password)
        {
            // Each field ends with a NUL, so an empty field still leaves its terminator.
            return Encoding.ASCII.GetBytes(apn + "\0" + user + "\0" + password + "\0");
        }

        internal static byte[] Join(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }
    }
}
