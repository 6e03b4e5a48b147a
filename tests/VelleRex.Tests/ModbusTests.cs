using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using DriveStandIn;
using VelleRex.Communicate;
using VelleRex.Language;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelleRex.Tests
{
    /// <summary>
    /// The drive stand-in serving station 1 on one end of a pty pair, and the Modbus link opened on
    /// the other end as the communication window opens it for "1-8-1-E" at 19200.
    /// </summary>
    public sealed class DriveFixture : IDisposable
    {
        private readonly PtyPair pair = new PtyPair();
        private readonly SerialPort drivePort;
        private readonly Thread thread;
        public readonly Modbus modbusRTU = new Modbus();

        public DriveFixture()
        {
            // The drive end uses 19200 baud, 8 data bits, even parity and 1 stop bit, to match the
            // link opened below as "1-8-1-E"; any mismatch would garble every frame.
            drivePort = new SerialPort(pair.B, 19200, Parity.Even, 8, StopBits.One);
            drivePort.Open();
            // Serve returns once drivePort is closed or a read fails. The thread is a background
            // thread, so a loop still running cannot keep the test process alive.
            thread = new Thread(() => new Drive(1).Serve(drivePort)) { IsBackground = true };
            thread.Start();
            // Throwing here fails every test in the class at setup instead of leaving them to
            // report reply errors.
            if (!modbusRTU.OpenPort(pair.A, "19200", "1", "8", "1"))
                throw new InvalidOperationException("Modbus did not open " + pair.A);
        }

        public void Dispose()
        {
            // Closing drivePort ends Serve's loop. The join waits up to two seconds for it, and
            // then the pair is disposed.
            modbusRTU.ClosePort();
            drivePort.Close();
            thread.Join(2000);
            pair.Dispose();
        }
    }

    public class ModbusTests : IClassFixture<DriveFixture>
    {
        private readonly Modbus modbusRTU;

        public ModbusTests(DriveFixture fixture)
        {
            modbusRTU = fixture.modbusRTU;
            // xUnit builds a new test class for each test but shares the fixture, so the station
            // is set back to 1 here after AnotherStationGivesNoReply leaves it at 2.
            modbusRTU.nStation = 1;
        }

        [Fact]
        public void WritesAreReadBack()
        {
            // A function 6 reply echoes the request: station, function, two address bytes, two
            // value bytes and the CRC, 8 bytes in all, so bytes 4 and 5 hold 1234.
            byte[] response = modbusRTU.WriteCoil(100, 6, 1234);
            Assert.Equal(8, response.Length);
            Assert.Equal(1234, response[4] << 8 | response[5]);
            // The drive stores function 0x41 through the same Write as function 6 and echoes it
            // the same way.
            response = modbusRTU.WriteCoil(101, 0x41, 0xBEEF);
            Assert.Equal(0x41, response[1]);
            Assert.Equal(0xBEEF, response[4] << 8 | response[5]);
            response = modbusRTU.WriteCoil(102, 16, 7);
            // The drive's function 16 reply echoes address 102 and a register count of 1.
            Assert.Equal(new byte[] { 1, 16, 0, 102, 0, 1 }, response[..6]);

            MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
            // ReadCoil returns false when the read succeeded. Registers 100 to 102 read back the
            // three values written above.
            Assert.False(modbusRTU.ReadCoil(100, 3, ref pkg));
            Assert.Equal(new[] { 1234, 0xBEEF, 7 }, pkg.nRegResult);
            Assert.Equal(0, pkg.nErrCode);
            Assert.False(pkg.bError);
        }

        [Fact]
        public void ExceptionRepliesAreReported()
        {
            // 25344 is Drive.nStatusFirst, which refuses writes with code 0x20. The reply is 5
            // bytes: station, 6 | 0x80 = 0x86, the code, then the CRC.
            byte[] response = modbusRTU.WriteCoil(25344, 6, 1);
            Assert.Equal(5, response.Length);
            Assert.Equal(0x86, response[1]);
            Assert.Equal(0x20, response[2]);

            MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
            // 0xF000 plus a count of 1 goes past Drive.nRegCount, so the drive sends exception 2;
            // the link is expected to report an exception reply as error 49.
            Assert.True(modbusRTU.ReadCoil(0xF000, 1, ref pkg));
            Assert.Equal(49, pkg.nErrCode);
            Assert.True(pkg.bError);
        }

        [Fact]
        public void AnotherStationGivesNoReply()
        {
            // The drive ignores frames for any station but 1, so the read is expected to report 50
            // (no reply) and the write to return an empty array.
            modbusRTU.nStation = 2;
            MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
            Assert.True(modbusRTU.ReadCoil(100, 1, ref pkg));
            Assert.Equal(50, pkg.nErrCode);
            Assert.Empty(modbusRTU.WriteCoil(100, 6, 1));
        }

        [Fact]
        public void DefaultsAreTheValuesAtStart()
        {
            modbusRTU.WriteCoil(5, 6, 55);
            MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
            // ReadDef is expected to return the values at start, so register 5 still reads 0 there
            // even after 55 was written, while ReadCoil sees 55.
            Assert.False(modbusRTU.ReadDef(4, 2, ref pkg));
            Assert.Equal(new[] { 0, 0 }, pkg.nRegResult);
            Assert.False(modbusRTU.ReadCoil(5, 1, ref pkg));
            Assert.Equal(55, pkg.nRegResult[0]);
        }
    }

    public class ModbusLinkTests
    {
        [Fact]
        public void ClosedPortIsReported()
        {
            LangHelper.SetEnum(2);
            Modbus modbusRTU = new Modbus();
            // With no port opened, a write is expected to return the single byte 0 and a read to
            // report error 51.
            Assert.Equal(new byte[] { 0 }, modbusRTU.WriteCoil(100, 6, 1));
            MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
            Assert.True(modbusRTU.ReadCoil(100, 1, ref pkg));
            Assert.Equal(51, pkg.nErrCode);

            // Shown is static, so it is cleared first to leave only the message from this failed
            // open.
            System.Windows.MessageBox.Shown.Clear();
            Assert.False(modbusRTU.OpenPort("/dev/no-such-port", "19200", "1", "8", "1"));
            Assert.False(modbusRTU.IsOpen);
            Assert.Equal(new[] { LangHelper.GetEnum("Modbus_0000") }, System.Windows.MessageBox.Shown);
        }

        /// <summary>
        /// A peer that answers each read with the given reply shows how the link judges replies
        /// that the drive stand-in never sends.
        /// </summary>
        [Fact]
        public void BadRepliesAreReported()
        {
            using (PtyPair pair = new PtyPair())
            using (SerialPort peer = new SerialPort(pair.B, 19200, Parity.Even, 8, StopBits.One))
            {
                peer.Open();
                Modbus modbusRTU = new Modbus();
                Assert.True(modbusRTU.OpenPort(pair.A, "19200", "1", "8", "1"));
                // Three replies the drive never sends, each a one-register read of value 9: one
                // from station 2 (expected 48), one whose last CRC byte is flipped (51), and a
                // valid one-register reply to a request for two registers (51).
                byte[] fromStation2 = WithCrc(2, 3, 2, 0, 9);
                byte[] badCrc = WithCrc(1, 3, 2, 0, 9);
                // WithCrc appends the CRC low byte first, so index ^1 is the high byte.
                badCrc[^1] ^= 0xFF;
                byte[] shortRead = WithCrc(1, 3, 2, 0, 9);
                Assert.Equal(48, Read(modbusRTU, peer, fromStation2));
                Assert.Equal(51, Read(modbusRTU, peer, badCrc));
                Assert.Equal(51, Read(modbusRTU, peer, shortRead, 2));
                modbusRTU.ClosePort();
            }
        }

        private static int Read(Modbus modbusRTU, SerialPort peer, byte[] reply, ushort nCount = 1)
        {
            // The peer waits for the whole 8-byte read request (station, function, address, count,
            // CRC) before replying. It loops because SerialPort.Read may return fewer bytes than
            // asked.
            Thread answer = new Thread(() =>
            {
                byte[] request = new byte[8];
                for (int n = 0; n < 8;)
                    n += peer.Read(request, n, 8 - n);
                peer.Write(reply, 0, reply.Length);
            });
            answer.Start();
            MODBUS_READPACKAGE pkg = new MODBUS_READPACKAGE();
            Assert.True(modbusRTU.ReadCoil(0, nCount, ref pkg));
            // Joining makes the next call's peer thread start only after this one has written its
            // reply.
            answer.Join();
            return pkg.nErrCode;
        }

        private static byte[] WithCrc(params byte[] frame)
        {
            // The Modbus CRC-16, the same as Drive.Crc: start at 0xFFFF, shift right through the
            // reflected polynomial 0xA001, low byte first.
            ushort crc = 0xFFFF;
            foreach (byte b in frame)
            {
                crc ^= b;
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            List<byte> result = new List<byte>(frame) { (byte)crc, (byte)(crc >> 8) };
            return result.ToArray();
        }
    }

    public class LangHelperTests
    {
        [Fact]
        public void SetEnumLoadsOneLanguage()
        {
            LangHelper.SetEnum(1);
            Assert.Equal("示波器", LangHelper.GetEnum("MainWindow_0001"));
            LangHelper.SetEnum(2);
            Assert.Equal("Scope", LangHelper.GetEnum("MainWindow_0001"));
            // Language 3 is expected to load nothing, so the key gives null.
            LangHelper.SetEnum(3);
            Assert.Null(LangHelper.GetEnum("MainWindow_0001"));
        }
    }
}
