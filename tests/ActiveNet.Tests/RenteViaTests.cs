/*
 * Round-trip tests for RenteVia's radio-2 body codecs. Each body from Bodies is written to bytes,
 * read into a fresh instance of its own type and written again, and must keep its expected length
 * and bytes. Instruction texts go to a body and back, and a JSON reader must fill nested cartridge
 * records. The two timestamp formats are checked with the process's time zone switched to one nine
 * hours off UTC, then restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using RenteVia;
using TorviTra;
using Xunit;

#pragma warning disable 612, 618 // the obsolete record and configuration codecs are still sent

namespace ActiveNet.Tests
{
    /// <summary>
    /// RenteVia's binary codecs: the radio-2 bodies and the Additional text they stand for.
    /// </summary>
    public class RenteViaTests
    {
        /// <summary>
        /// Fixed field values for the tool-parameters body, so that two records differ only in
        /// CartridgeId.
        /// </summary>
        private static CartridgeRecord Record(ushort id)
        {
            return new CartridgeRecord { CartridgeId = id, MaxCurrent = 7, Order = 1, NumAdjustmentsComplete = 300, TotalMicrons = 70000, DateFirstInstalled = 1500, DateLastAdjusted = 1800 };
        }

        /// <summary>
        /// Each entry is a body and the byte length its ToArray must return, in the order the
        /// theory below takes them.
        /// </summary>
        public static IEnumerable<object[]> Bodies()
        {
            yield return new object[] { new ToolOpDataReadValue { Address = 0x64, DataType = ToolOpDataReadValue.Types.SignedInt16, Value = -2 }, 7 };
            yield return new object[] { new ToolOpDataWriteValue { Address = 0x200, ValueType = ToolOpDataWriteValue.Types.UnsignedInt32, Value = 70000 }, 7 };
            yield return new object[] { new ToolOpDataManualDrive { Pocket = 3, Duration = 12, Direction = -1 }, 3 };
            yield return new object[] { new ToolOpDataCartridgeIDs { CartridgeIDs = new ushort[] { 300, 301, 0, 65535 } }, 10 };
            var adcs = new ToolOpDataReadCartridgeADCs();
            // Eight 16-bit values, the last at the top of the range, are copied into the start of
            // the ADC array the body already holds.
            new ushort[] { 1, 2, 3, 4, 5, 6, 7, 65535 }.CopyTo(adcs.ADC, 0);
            yield return new object[] { adcs, 16 };
            var records = new ToolOpDataCartridgeRecords { AdjustmentsStarted = 9, CartridgeRecords = new[] { new ToolOpDataCartridgeRecords.CartridgeRecord { CartridgeId = 301, MaxCurrent = 7, NumAdjustmentsPartial = 2, TotalMicrons = 70000 } } };
            yield return new object[] { records, 21 };
            yield return new object[] { new ToolOpDataToolConfig { ToolId = 2001, NumCartridges = 8, BatteryMinOnPc = 300, RFChannel = 4, SoftwareVersion = 0x0105 }, 20 };
            yield return new object[] { new ToolOpDataToolParameters { ToolId = 2001, NumCartridges = 8, HardwareVersion = 3, AdjustmentsStarted = 12, CartridgeRecords = new[] { Record(301), Record(302) } }, 53 };
            var calibration = new ToolOpDataCartridgeCalibration();
            // The calibration text is 2, 301 and 32, then the 32 values 100 to 131, then 10, 900,
            // 5, 20 and 30; its 77-byte body is the odd-length case.
            calibration.Parse("2,301,32," + string.Join(",", Enumerable.Range(100, 32)) + ",10,900,5,20,30");
            yield return new object[] { calibration, 77 };
        }

        /// <summary>
        /// Each body has its documented size, and reading it back and writing it again gives the same
        /// bytes. The calibration body has an odd length, which its reader must accept.
        /// </summary>
        [Theory]
        [MemberData(nameof(Bodies))]
        public void ToolOpDataReadsBackTheBytesItWrites(IToolOpData data, int length)
        {
            var bytes = data.ToArray();
            // Activator needs a public parameterless constructor on each body type. Comparing
            // bytes rather than objects avoids relying on any equality the body types define.
            var readBack = (IToolOpData)Activator.CreateInstance(data.GetType());
            readBack.FromArray(bytes);

            Assert.Equal(length, bytes.Length);
            // A second ToArray equal to the first means the reader restored every field the writer
            // emits, including the calibration body's odd trailing byte.
            Assert.Equal(bytes, readBack.ToArray());
        }

        /// <summary>
        /// The text of a request survives its binary body, for the instructions whose reply has the
        /// request's layout.
        /// </summary>
        [Theory]
        [InlineData(PacketToolOp.Instructions.ReadValue, "16,1,513", 7)]
        [InlineData(PacketToolOp.Instructions.CartridgeIDs, "301,302,303,304,305,306,0,0", 18)]
        [InlineData(PacketToolOp.Instructions.WriteToolConfiguration, "000007D108030214050A012C00FA0A0400030105", 20)]
        [InlineData(PacketToolOp.Instructions.ToolParameters, "000007D0080A0205050A2124050A0400010002,3,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E,0102030405060708090A0B0C0D0E", 193)]
        public void AdditionalTextSurvivesTheBinaryBody(PacketToolOp.Instructions instruction, string additional, int length)
        {
            var toolOp = new PacketToolOp { Instruction = instruction, Additional = additional };

            // Both the instruction and the text are set before conversion; the expected body
            // length differs by instruction, from 7 to 193 bytes.
            var body = toolOp.AdditionalToArray();

            Assert.Equal(length, body.Length);
            Assert.Equal(additional, toolOp.AdditionalFromArray(body));
        }

        /// <summary>
        /// A reply is read by the count it carries.
        /// </summary>
        [Fact]
        public void CartridgeIdsReplyWithFewerIdsThanTheTextFillsTheRestWithZeros()
        {
            var reply = new ToolOpDataCartridgeIDs { CartridgeIDs = new ushort[] { 301, 302, 303, 304 } }.ToArray();

            // Only the instruction is set, so the reply bytes are read in the CartridgeIDs layout,
            // and the four IDs are padded with zeros to eight places in the text.
            var text = new PacketToolOp { Instruction = PacketToolOp.Instructions.CartridgeIDs }.AdditionalFromArray(reply);

            Assert.Equal("301,302,303,304,0,0,0,0", text);
        }

        /// <summary>
        /// JSON with the declared member names fills the cartridge records too, not only the
        /// packet around them.
        /// </summary>
        [Fact]
        public void JsonFillsCartridgeRecordsByTheirDeclaredNames()
        {
            // The JSON names are camel case, and DataContractJsonSerializer matches member names
            // exactly, so these must equal the declared data member names.
            var parameters = FromJson<ToolOpDataToolParameters>("{\"toolId\":2001,\"cartridgeRecords\":[{\"cartridgeId\":301,\"totalMicrons\":70000}]}");
            var records = FromJson<ToolOpDataCartridgeRecords>("{\"adjustmentsStarted\":9,\"cartridgeRecords\":[{\"cartridgeId\":302,\"totalMicrons\":80000}]}");

            Assert.Equal(2001u, parameters.ToolId);
            Assert.Equal(301, parameters.CartridgeRecords[0].CartridgeId);
            Assert.Equal(70000u, parameters.CartridgeRecords[0].TotalMicrons);
            Assert.Equal(9u, records.AdjustmentsStarted);
            Assert.Equal(302, records.CartridgeRecords[0].CartridgeId);
            Assert.Equal(80000u, records.CartridgeRecords[0].TotalMicrons);
        }

        private static T FromJson<T>(string json)
        {
            // UTF-8 bytes in a memory stream, which ReadObject reads from the start.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        /// <summary>
        /// A stamp made from a UTC time reads back as that UTC time where local time is not UTC.
        /// </summary>
        [Fact]
        public void TimestampsReadBackAsTheUtcTimeTheyWereMadeFrom()
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // On Unix the TZ variable chooses the local zone. ClearCachedData makes
                // TimeZoneInfo.Local pick up the change instead of a zone cached earlier.
                Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
                TimeZoneInfo.ClearCachedData();
                var time = new DateTime(2024, 2, 29, 13, 45, 0, DateTimeKind.Utc);

                // Guards the setup: if the platform ignores TZ, local time stays at its old offset
                // and the test fails here instead of passing with local time equal to UTC.
                Assert.Equal(TimeSpan.FromHours(9), TimeZoneInfo.Local.BaseUtcOffset);
                // 13:45 UTC is 22:45 in Tokyo on the same day. Timestamp2 is compared only by its
                // date, while Timestamp32 is compared to the full time.
                Assert.Equal(time.Date, Timestamp2.ToDateTime(Timestamp2.ToTimestamp(time)));
                Assert.Equal(time, Timestamp32.ToDateTime(Timestamp32.ToTimestamp(time)));
            }
            finally
            {
                // Restores the earlier TZ, where a null value removes the variable, and clears the
                // cache again so later tests see the original zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
