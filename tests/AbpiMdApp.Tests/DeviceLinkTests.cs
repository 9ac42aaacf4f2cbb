/*
 * Feeds hand-built device frames from DevicePackets into the connectivity and measurement classes
 * and checks what comes out. MeasurementBufferModel gathers numbered measurement packets into one
 * measurement, and MeasurementData converts such a buffer into results. SerialDataProcessor is
 * exercised through reflection to show that one damaged frame in a byte stream does not stop later
 * frames from being delivered. Other tests cover CRC checking, parsing of text replies and framing
 * of commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using AbpiMdApp.Connectivity;
using AbpiMdApp.Connectivity.Models;
using AbpiMdApp.Measurement;
using Xunit;
using static AbpiMdApp.Tests.DevicePackets;

namespace AbpiMdApp.Tests
{
    public class DeviceLinkTests
    {
        /// <summary>
        /// All packets of one measurement share this epoch. The expected MeasurementDate equals its
        /// UTC time, so in any other time zone the test fails if the buffer converts to local time.
        /// </summary>
        private const int Epoch = 1700000000; // 2023-11-14 22:13:20 UTC

        [Fact]
        public void MeasurementPacketsAreAssembledIntoOneMeasurement()
        {
            // Each packet type carries one field, and the packets are numbered 0 to 10 in order.
            // Type 248 appears twice, and its two short lists are joined. Type 224 holds a name
            // padded with NUL bytes.
            var packets = new[]
            {
                MeasurementPacket(240, Epoch, 0, Ints(11)),
                MeasurementPacket(241, Epoch, 1, Ints(3)),
                MeasurementPacket(244, Epoch, 2, Ints(2)),
                MeasurementPacket(245, Epoch, 3, Results(120.5f, 80, 93, 1.5f, 72, 10, 0)),
                MeasurementPacket(246, Epoch, 4, Results(130, 85, 100, 2, 71, 11, 0)),
                MeasurementPacket(247, Epoch, 5, Results(110, 70, 83, 1, 70, 12, 3)),
                MeasurementPacket(224, Epoch, 6, Encoding.UTF8.GetBytes("Ana\0\0\0")),
                MeasurementPacket(248, Epoch, 7, Shorts(1, -2, 300)),
                MeasurementPacket(248, Epoch, 8, Shorts(4, 5)),
                MeasurementPacket(249, Epoch, 9, Shorts(10, 11, 12, 13, 14)),
                MeasurementPacket(250, Epoch, 10, Shorts(20, 21, 22, 23, 24)),
            };
            var buffer = new MeasurementBufferModel();

            foreach (var packet in packets)
            {
                // Every built packet must pass the CRC check before it is processed, which also
                // shows that DevicePackets.Crc matches CrcAlgorithm.
                Assert.True(CrcAlgorithm.IsCrcValid(new AbpiPackage(packet).Data));
                buffer.ProcessData(packet);
            }

            Assert.Equal(MeasurementType.ABI, buffer.MeasurementType);
            Assert.Equal(MeasuredArm.Left, buffer.ArmUsed);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), buffer.MeasurementDate);
            Assert.Equal(120.5f, buffer.ArmResults.Sys);
            Assert.Equal(72, buffer.ArmResults.HR);
            Assert.Equal(130f, buffer.LeftLegResults.Sys);
            Assert.Equal(85f, buffer.LeftLegResults.Dia);
            // The error comes from the last integer of the third results packet, type 247.
            Assert.Equal(3, buffer.RightLegResults.Error);
            Assert.Equal("Ana", buffer.PatientFirstName);
            // The two type-248 packets are joined in arrival order: three shorts, then two.
            Assert.Equal(new short[] { 1, -2, 300, 4, 5 }, buffer.ArmWaveforms);
            Assert.Equal(new short[] { 10, 11, 12, 13, 14 }, buffer.LeftLegWaveforms);
            Assert.Equal(new short[] { 20, 21, 22, 23, 24 }, buffer.RightLegWaveforms);
        }

        [Fact]
        public void MeasurementWithoutArmCuffOrWaveformsIsConverted()
        {
            // No arm-results packet and no waveform packets are sent, so the conversion has to
            // cope with an empty arm cuff and empty waveforms.
            var buffer = new MeasurementBufferModel();
            buffer.ProcessData(MeasurementPacket(241, Epoch, 0, Ints(3)));
            buffer.ProcessData(MeasurementPacket(246, Epoch, 1, Results(130, 85, 100, 2, 71, 11, 0)));
            buffer.ProcessData(MeasurementPacket(252, Epoch, 2, Results(118, 78, 90, 1, 70, 9, 0)));
            buffer.ProcessData(MeasurementPacket(253, Epoch, 3, Results(122, 80, 94, 1, 70, 9, 0)));

            var measurement = new MeasurementData(buffer);

            // A missing arm cuff gives a null brachial pressure, a heart rate of 0 and no
            // measurement points, while the leg results are still taken over.
            Assert.Null(measurement.EndBrachialPressure);
            Assert.Equal(0, measurement.HeartRate);
            Assert.Empty(measurement.MeasurementPoints);
            Assert.Equal(130f, measurement.EndLeftAnklePressure.SystolicPressure);
            Assert.True(measurement.IsSmartArm);
            Assert.Equal(-200, measurement.SPAMP);
        }

        [Fact]
        public void LiveParsingGoesOnAfterAPacketThatLostAByte()
        {
            // The processor's timer is WPF's, which cannot be made here; live parsing does not use it.
            var processor = (SerialDataProcessor)RuntimeHelpers.GetUninitializedObject(typeof(SerialDataProcessor));
            // Skipping the constructor leaves every field unset, so the package buffer and the
            // handler's backing field are set by hand; the handler adds each delivered package to
            // received.
            var received = new List<byte[]>();
            var fields = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(SerialDataProcessor).GetField("_packageBuffer", fields).SetValue(processor, new List<byte>());
            typeof(SerialDataProcessor).GetField("<HandleReceivedPackage>k__BackingField", fields).SetValue(processor, (Action<byte[]>)received.Add);
            // Dropping index 5 removes one text byte but keeps the declared length of 14. A parser
            // that trusts the length can read into the first whole frame's start byte, which is
            // why the whole reply is sent twice and only one copy has to arrive.
            byte[] broken = Reply("BootloaderIdle").Where((b, i) => i != 5).ToArray();
            byte[] whole = Reply("OK\r\n");

            typeof(SerialDataProcessor).GetMethod("ProcessReceivedData", fields).Invoke(processor, new object[] { broken.Concat(whole).Concat(whole).ToArray() });

            Assert.Contains(whole, received);
        }

        [Fact]
        public void PatientPacketsGiveSexBirthDateAndGdtFlag()
        {
            var buffer = new MeasurementBufferModel();

            buffer.ProcessData(MeasurementPacket(226, Epoch, 0, Ints(1)));
            // Minus 365 days of seconds from 1970-01-01 is 1969-01-01, because 1969 is not a leap
            // year.
            buffer.ProcessData(MeasurementPacket(227, Epoch, 1, Ints(-86400 * 365)));
            buffer.ProcessData(MeasurementPacket(251, Epoch, 2, Ints(1)));
            // Two type-242 packets are joined into one comment without any separator being added,
            // so the first carries the space.
            buffer.ProcessData(MeasurementPacket(242, Epoch, 3, Encoding.UTF8.GetBytes("after ")));
            buffer.ProcessData(MeasurementPacket(242, Epoch, 4, Encoding.UTF8.GetBytes("exercise")));

            Assert.Equal(1, buffer.PatientGender);
            Assert.Equal(new DateTime(1969, 1, 1), buffer.PatientBirthDate);
            Assert.True(buffer.IsGdtRequest);
            Assert.Equal("after exercise", buffer.Comment);
        }

        [Fact]
        public void CrcFollowsTheStm32WordOrderAndRejectsDamage()
        {
            // CRC-32/MPEG-2 of "123456789" is 0x0376E6E7; the STM32 unit reads each word little-endian.
            var data = Encoding.ASCII.GetBytes("432187659").Concat(new byte[] { 0xE7, 0xE6, 0x76, 0x03 }).ToArray();
            // The bytes are "123456789" with each full 4-byte word reversed, the trailing '9' left
            // as it is, and then the CRC in little-endian order.
            Assert.True(CrcAlgorithm.IsCrcValid(data));

            var packet = new AbpiPackage(MeasurementPacket(245, Epoch, 3, Results(120, 80, 93, 1, 72, 10, 0)));
            // Flipping a single bit inside the packet must make an otherwise valid CRC fail.
            packet.Data[9] ^= 0x01;
            Assert.False(CrcAlgorithm.IsCrcValid(packet.Data));
        }

        [Fact]
        public void DeviceRepliesAreRead()
        {
            Assert.Equal(DeviceStatus.BootloaderIdle, new StatusPackage(Reply("BootloaderIdle")).Status);

            // Fields are separated by spaces in the form KEY:value, and the value keeps its later
            // colons, so the Bluetooth address comes back whole.
            var id = new DeviceIDPackage(Reply("MODNAME:ABPI-20 MODROLE:main MODSN:20-1234 MODBT:00:11:22\r\n"));
            Assert.Equal("ABPI-20", id.Name);
            Assert.Equal("20-1234", id.SerialNumber);
            Assert.Equal("00:11:22", id.BluetoothAddress);

            var details = new DeviceDetailsPackage(Reply("MODMODEL:M1 MODREF:R7 MODSW:1.2.3 MODGUI:2.0.1 MODHW:H4 MODPROD:5.3.2021 MODCALIB:17.10.2023 MODCREM:1700000000\r\n"));
            Assert.Equal(new Version(1, 2, 3), details.FirmwareVersion);
            Assert.Equal(new Version(2, 0, 1), details.GuiVersion);
            Assert.Equal("H4", details.HardwareVersion);
            // Dates are read as day.month.year, so 5.3.2021 becomes the 5th of March.
            Assert.Equal(new DateTime(2021, 3, 5), details.ProductionDate);
            Assert.Equal(new DateTime(2023, 10, 17), details.CalibrationDate);

            Assert.True(new ResponsePackage(Reply("OK\r\n")).StatusOK);
            // A reply consisting of a single NUL byte counts as OK, just as "OK" does.
            Assert.True(new ResponsePackage(Reply("\0")).StatusOK);
            Assert.False(new ResponsePackage(Reply("ERROR\r\n")).StatusOK);
        }

        [Fact]
        public void CommandsAreFramed()
        {
            // The frame is start byte B5, type 0, length 8, "STATUS\r\n" and end byte A9.
            Assert.Equal(new byte[] { 0xB5, 0, 8, (byte)'S', (byte)'T', (byte)'A', (byte)'T', (byte)'U', (byte)'S', 13, 10, 0xA9 },
                CommandPackage.Create(AbpiCommand.StatusCmd));
        }
    }
}
