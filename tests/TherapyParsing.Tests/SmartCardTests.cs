/*
 * Builds smart cards in code and checks parsing, validation and conversion. A card is a leading
 * byte, 0 for SmartCardTypeZero, followed by blocks, each an id byte, a two-byte data length and
 * that much data. Block 1 holds sessions and block 2 holds FOSQ data. A card without block 2
 * parses with a null CDB and converts with null PatientQuestionnaires.
 */
using System;
using System.Linq;
using Encore.Utilities;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Main;
using static TherapyParsing.Tests.TestData;

namespace TherapyParsing.Tests
{
    public class SmartCardTests
    {
        private static readonly ByteManipulator Bytes = new ByteManipulator(true);

        private static byte[] Block(byte id, params byte[] data)
        {
            // The length counts data bytes only. For example, Card's block 2 has four time bytes
            // and three more, so its length is 7.
            return Join(new[] { id }, Bytes.UintToTwoByte((uint)data.Length), data);
        }

        private static byte[] Sessions(params uint[] durations)
        {
            // Each session is eight bytes: the four bytes of Seconds for its start, then its
            // duration in seconds. Session i starts i days after Night.
            return Block(1, durations.SelectMany((seconds, i) => Join(Bytes.UintToFourByte(Seconds(Night.AddDays(i))), Bytes.UintToFourByte(seconds))).ToArray());
        }

        /// <summary>
        /// Block 2 holds a date followed by 2, 5, 6, and parsing expects answers 5 and 6. A block
        /// claiming 2 but holding one answer is listed as malformed below.
        /// </summary>
        private static readonly byte[] Card = Join(new byte[] { 0 }, Sessions(3600, 7200), Block(2, Join(Bytes.UintToFourByte(Seconds(Night)), new byte[] { 2, 5, 6 })));

        [Fact]
        public void CardGivesItsSessionsAndFOSQs()
        {
            var card = (SmartCardTypeZero)TherapyDataParsing.ParseSmartCardData(Card);

            Assert.Equal(new[] { (Night, TimeSpan.FromHours(1)), (Night.AddDays(1), TimeSpan.FromHours(2)) }, card.Sessions.Select(s => (s.StartTime, s.Duration)));
            Assert.Equal(Night, card.CDB.FOSQs.Single().Date);
            Assert.Equal(new byte[] { 5, 6 }, card.CDB.FOSQs[0].Answers);
            Assert.Null(((SmartCardTypeZero)TherapyDataParsing.ParseSmartCardData(Join(new byte[] { 0 }, Sessions(60)))).CDB);
        }

        [Fact]
        public void MalformedCardsGiveNull()
        {
            var malformed = new[]
            {
                new byte[0], Join(new byte[] { 1 }, Sessions(60)), Join(new byte[] { 0 }, Block(3, 1)), Card.Take(Card.Length - 1).ToArray(),
                new byte[] { 0, 1, 4, 0, 1, 2, 3, 4 }, Join(new byte[] { 0 }, Block(2, 1, 2, 3, 4, 2, 5))
            };
            foreach (byte[] data in malformed)
            {
                Assert.Null(TherapyDataParsing.ParseSmartCardData(data));
            }
        }

        [Fact]
        public void CardValidationWarnsOfEmptyAndOverlongSessions()
        {
            // Durations of 1 and 86400 seconds are both within limits. In the second card, 0 and
            // 86401 each draw a Warning and 60 draws nothing.
            Assert.True(TherapyDataValidation.ValidateIDeviceDataFormat(TherapyDataParsing.ParseSmartCardData(Join(new byte[] { 0 }, Sessions(1, 86400)))).IsValid);
            var results = TherapyDataValidation.ValidateIDeviceDataFormat(TherapyDataParsing.ParseSmartCardData(Join(new byte[] { 0 }, Sessions(0, 86401, 60))));
            Assert.Equal(new[] { "Warning", "Warning" }, results.Select(result => result.Tag));
        }

        [Fact]
        public void CardBecomesARecordWithItsFOSQs()
        {
            DownloadInfo info = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(TherapyDataParsing.ParseSmartCardData(Card));

            Assert.Equal(2, info.PTD.Sessions.Count);
            // A smart card record leaves DataSource and SourceCategory Unknown, unlike the XML
            // path, which sets Xml and Software.
            Assert.Equal((DeviceDataSource.Unknown, SourceCategories.Unknown), (info.PTD.DataSource, info.PTD.SourceCategory));
            Assert.Equal(new byte[] { 5, 6 }, info.PatientQuestionnaires.Single().Answers);
            Assert.Null(TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(TherapyDataParsing.ParseSmartCardData(Join(new byte[] { 0 }, Sessions(60)))).PatientQuestionnaires);
        }

        [Fact]
        public void StoredCardBecomesARecord()
        {
            Assert.Equal(2, TherapyDataConversion.ConvertByteArrayToPTD(Card, StoredTherapyDataTypes.SmartCard).Sessions.Count);
            // The raw-record overload copies SerialNumber onto the PTD it builds.
            var raw = new PatientTherapyDeviceDataRaw { StoredTherapyDataType = StoredTherapyDataTypes.SmartCard, RawTherapyData = Card, SerialNumber = "s" };
            PatientTherapyDeviceData ptd = TherapyDataConversion.ConvertByteArrayToPTD(raw);
            Assert.Equal((2, "s"), (ptd.Sessions.Count, ptd.SerialNumber));
        }
    }
}
