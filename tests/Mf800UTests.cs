/*
 * Checks MF_800U.MF_800U call by call, from its static hex helpers and port handling up to card
 * blocks and value blocks. Each card test starts from Ready or Sector1, which chain setup calls
 * without checking their results. So a broken setup step surfaces only as a failing assert later
 * in the test. Port and baud are set as properties before rf_init_com, which takes no arguments.
 */
using System;
using System.Diagnostics;
using Xunit;
using MF_800U;
using Reader = MF_800U.MF_800U;

namespace MF800U.Tests
{
    public class Mf800UTests
    {
        // The stand-in card's serial as rf_anticoll gives it.
        const string Serial = "3A7C51E2";
        /// <summary>
        /// Twelve hex digits make six bytes. Authentication also uses this same key as key B.
        /// </summary>
        const string Key = "FFFFFFFFFFFF";

        // Port open, antenna on, type A and a card requested.
        static Reader Ready()
        {
            // rf_init_com reads these properties, so they must be set before it is called.
            var reader = new Reader { PortNo = 1, Baud = Baud.baud_115200 };
            reader.rf_init_com();
            reader.rf_antenna_sta(AntennaStatus.enable);
            reader.rf_init_type(WorkType.TYPE_A);
            reader.rf_request(RequestMode.All_Mode);
            return reader;
        }

        // Ready, then the card selected and sector 1 authenticated with key A.
        static Reader Sector1()
        {
            var reader = Ready();
            string serial = "";
            // rf_select needs the exact serial that rf_anticoll returned, and authentication comes
            // only after select.
            reader.rf_anticoll(ref serial);
            reader.rf_select(serial);
            reader.rf_M1_authentication2(KeyModel.Model_keyA, 1, Key);
            return reader;
        }

        [Fact]
        public void HexConversions()
        {
            Assert.Equal("0AFF12", Reader.ToHexString(Reader.ToDigitsBytes("0AFF12")));
            // An odd digit count is padded with a zero nibble at the end, so "ABC" gives 0xAB and
            // 0xC0.
            Assert.Equal(new byte[] { 0xAB, 0xC0 }, Reader.ToDigitsBytes("ABC"));
            // Lower-case digits are expected to convert the same as upper-case.
            Assert.Equal(new byte[] { 0xAB, 0xCD }, Reader.ToDigitsBytes("abcd"));
            // 'G' is not a hex digit and counts as 0, as the GetHexBitsValue('g') check below
            // shows, so "G1" packs to 0x01.
            Assert.Equal(new byte[] { 0x01 }, Reader.ToDigitsBytes("G1"));
            Assert.Equal(15, Reader.GetHexBitsValue((byte)'f'));
            Assert.Equal(0, Reader.GetHexBitsValue((byte)'g'));
        }

        [Fact]
        public void SleepWaitsTheTimeAsked()
        {
            var watch = Stopwatch.StartNew();
            new Reader().sleep(50);
            // Only a lower bound is checked, because the wait may overrun.
            Assert.True(watch.Elapsed.TotalMilliseconds >= 50);
        }

        [Fact]
        public void LibVerGivesAVersion()
        {
            Assert.Matches("^[0-9]+$", new Reader().lib_ver());
        }

        [Fact]
        public void OpenAndClosePort()
        {
            var reader = new Reader { PortNo = 1, Baud = Baud.baud_9600 };
            Assert.True(reader.rf_init_com());
            Assert.True(reader.rf_closePort());
            // Closing a port that is already closed is expected to fail.
            Assert.False(reader.rf_closePort());
            // The cast to 12345 makes a Baud value that the open must refuse. The port stays
            // closed, so the close and the light call then fail too.
            reader.Baud = (Baud)12345;
            Assert.False(reader.rf_init_com());
            Assert.False(reader.rf_closePort());
            Assert.False(reader.rf_light(LightColor.red));
        }

        [Fact]
        public void GetModel()
        {
            var reader = Ready();
            Assert.Equal("MF-800U  Length 7", reader.rf_get_model());
            reader.rf_closePort();
            // With the port closed, the model is expected to come back as an empty string, not an
            // exception.
            Assert.Equal("", reader.rf_get_model());
        }

        [Fact]
        public void DeviceNumber()
        {
            var reader = Ready();
            Assert.True(reader.rf_init_device_num(7));
            Assert.Equal("7", reader.rf_get_device_number());
            // 300 is past a single byte's top of 255, yet the test still expects it back
            // unchanged.
            Assert.True(reader.rf_init_device_num(300));
            Assert.Equal("300", reader.rf_get_device_number());
        }

        [Fact]
        public void InitType()
        {
            var reader = Ready();
            Assert.True(reader.rf_init_type(WorkType.ISO15693));
            // Under ISO15693, the All_Mode request is expected to fail.
            Assert.False(reader.rf_request(RequestMode.All_Mode));
            // The cast value 0x43 is expected to be refused.
            Assert.False(reader.rf_init_type((WorkType)0x43));
            Assert.True(reader.rf_init_type(WorkType.TYPE_A));
            Assert.True(reader.rf_request(RequestMode.All_Mode));
        }

        [Fact]
        public void Antenna()
        {
            var reader = Ready();
            Assert.True(reader.rf_antenna_sta(AntennaStatus.disable));
            // With the antenna off, the request finds no card.
            Assert.False(reader.rf_request(RequestMode.All_Mode));
            Assert.True(reader.rf_antenna_sta(AntennaStatus.enable));
            Assert.True(reader.rf_request(RequestMode.All_Mode));
        }

        [Fact]
        public void Light()
        {
            var reader = Ready();
            // Enum.GetValues visits every defined color, so a newly added color is covered without
            // changing this loop.
            foreach (LightColor color in Enum.GetValues(typeof(LightColor)))
                Assert.True(reader.rf_light(color));
            // The cast value 4 is expected to be refused.
            Assert.False(reader.rf_light((LightColor)4));
        }

        [Fact]
        public void Display()
        {
            // The clock and display calls run on a reader whose port was never opened.
            var reader = new Reader();
            Assert.True(reader.WriteTime(new byte[] { 0x26, 0x12, 0x14, 0x01, 0x09, 0x30, 0x00 }));
            // The seven written bytes are expected back as 14 hex digits, then two spaces and the
            // word length with the count.
            Assert.Equal("26121401093000  length 7", reader.ReadTime());
            Assert.True(reader.DisplayTime(1));
            // DisplayTime is expected to accept 1 and refuse 2.
            Assert.False(reader.DisplayTime(2));
            Assert.True(reader.DisPlayString(new byte[] { 0x41, 0x42 }, 2));
        }

        [Fact]
        public void RequestAnticollSelectHalt()
        {
            var reader = Ready();
            string serial = "";
            Assert.True(reader.rf_anticoll(ref serial));
            Assert.Equal(Serial, serial);
            // The serial with its last digit changed from 2 to 3 must not select.
            Assert.False(reader.rf_select("3A7C51E3"));
            Assert.True(reader.rf_select(serial));
            Assert.True(reader.rf_halt());
            // After halt, a Halt_Mode request is expected to fail, while an All_Mode request still
            // finds the card.
            Assert.False(reader.rf_request(RequestMode.Halt_Mode));
            Assert.True(reader.rf_request(RequestMode.All_Mode));
        }

        [Fact]
        public void Authentication()
        {
            var reader = Sector1();
            Assert.True(reader.rf_M1_authentication2(KeyModel.Model_keyA, 1, Key));
            Assert.True(reader.rf_M1_authentication2(KeyModel.Model_keyB, 1, Key));
            // A key that differs only in its last digit must fail.
            Assert.False(reader.rf_M1_authentication2(KeyModel.Model_keyA, 1, "FFFFFFFFFFFE"));
        }

        [Fact]
        public void WriteAndReadBlocks()
        {
            var reader = Sector1();
            Assert.True(reader.rf_M1_write(4, "00112233445566778899AABBCCDDEEFF"));
            Assert.True(reader.rf_M1_write(5, "0123456789ABCDEF0123456789ABCDEF"));
            // A block takes 32 hex digits, as the other writes show. Four digits are only two
            // bytes, so this write is refused.
            Assert.False(reader.rf_M1_write(4, "0011"));
            Assert.Equal("00112233445566778899AABBCCDDEEFF", reader.rf_M1_read(4));
            Assert.Equal("0123456789ABCDEF0123456789ABCDEF", reader.rf_M1_read(5));
            // With four blocks a sector, block 8 lies in sector 2, which was never authenticated.
            // So the read gives an empty string and the write below fails.
            Assert.Equal("", reader.rf_M1_read(8));
            Assert.False(reader.rf_M1_write(8, "00112233445566778899AABBCCDDEEFF"));
            Assert.True(reader.rf_M1_authentication2(KeyModel.Model_keyA, 0, Key));
            // Even with sector 0 authenticated, block 0 is expected to refuse the write.
            Assert.False(reader.rf_M1_write(0, "00112233445566778899AABBCCDDEEFF"));
        }

        [Fact]
        public void ValueBlocks()
        {
            var reader = Sector1();
            Assert.True(reader.rf_M1_initval(6, 100));
            Assert.True(reader.rf_M1_increment(6, 25));
            Assert.True(reader.rf_M1_decrement(6, 5));
            // 100 + 25 - 5 = 120.
            Assert.Equal(120, reader.rf_M1_readval(6));
            // Overwriting block 5 as plain data removes its value-block form. So the increment
            // fails, and readval throws instead of returning a number.
            Assert.True(reader.rf_M1_write(5, "00000000000000000000000000000000"));
            Assert.False(reader.rf_M1_increment(5, 1));
            Assert.Throws<InvalidOperationException>(() => reader.rf_M1_readval(5));
        }
    }
}
