using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using VelleRex.Language;

namespace VelleRex.Communicate
{
    /// <summary>
    /// Result of a register read. On success nRegResult holds one value from 0 to 65535 for each
    /// register read. On failure bError is true, nErrCode tells why and nRegResult keeps what it
    /// held before.
    /// </summary>
    public struct MODBUS_READPACKAGE
    {
        public int[] nRegResult;
        public int nErrCode;
        public bool bError;
    }

    /// <summary>
    /// Modbus RTU master on a serial port. A lock lets one transaction run at a time, so the UI
    /// thread and the page threads share one link.
    /// </summary>
    public class Modbus
    {
        public const int nErrStation = 48;
        public const int nErrException = 49;
        public const int nErrTimeout = 50;
        public const int nErrFrame = 51;
        private const int nTimeout = 500;

        private SerialPort port = null;
        private readonly object oLock = new object();
        public ushort nStation = 1;
        /// <summary>
        /// The CRC-16 polynomial in reflected form.
        /// </summary>
        public ushort nCRC = 0xA001;

        public bool IsOpen
        {
            get { return port != null && port.IsOpen; }
        }

        public string[] GetPorts()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// strParity is "0" for none, "1" for even and "2" for odd; strStopBits is "1" or "2".
        /// </summary>
        public bool OpenPort(string strPort, string strBaud, string strParity, string strDataBits, string strStopBits)
        {
            bool bOpen = false;
            lock (oLock)
            {
                try
                {
                    if (port != null)
                        port.Close();
                    Parity parity = Parity.None;
                    if (strParity == "1")
                        parity = Parity.Even;
                    else if (strParity == "2")
                        parity = Parity.Odd;
                    StopBits stopBits = strStopBits == "2" ? StopBits.Two : StopBits.One;
                    port = new SerialPort(strPort, Convert.ToInt32(strBaud), parity, Convert.ToInt32(strDataBits), stopBits);
                    port.ReadTimeout = nTimeout;
                    port.WriteTimeout = nTimeout;
                    port.Open();
                    bOpen = true;
                }
                catch (Exception)
                {
                    port = null;
                }
            }
            if (!bOpen)
                MessageBox.Show(LangHelper.GetEnum("Modbus_0000"));
            return bOpen;
        }

        public void ClosePort()
        {
            lock (oLock)
            {
                try
                {
                    if (port != null)
                        port.Close();
                }
                finally
                {
                    port = null;
                }
            }
        }

        /// <summary>
        /// Reads nCount holding registers from nAddr with function 3. Returns false on success and
        /// true on failure, as the pages expect.
        /// </summary>
        public bool ReadCoil(ushort nAddr, ushort nCount, ref MODBUS_READPACKAGE pkg)
        {
            return ReadRegisters(3, nAddr, nCount, ref pkg);
        }

        /// <summary>
        /// Reads nCount default values from the relative offset nOffset with the drive's function
        /// 0x42. Same results as ReadCoil.
        /// </summary>
        public bool ReadDef(ushort nOffset, ushort nCount, ref MODBUS_READPACKAGE pkg)
        {
            return ReadRegisters(0x42, nOffset, nCount, ref pkg);
        }

        /// <summary>
        /// Writes one register with function 6, 0x41 (write and store) or 16. Returns the reply as
        /// received, an empty array when nothing came back, and { 0 } when the port is not open.
        /// </summary>
        public byte[] WriteCoil(ushort nAddr, byte nFunc, ushort nValue)
        {
            List<byte> request = new List<byte> { (byte)nStation, nFunc, (byte)(nAddr >> 8), (byte)nAddr };
            if (nFunc == 16)
                request.AddRange(new byte[] { 0, 1, 2 });
            request.Add((byte)(nValue >> 8));
            request.Add((byte)nValue);
            byte[] reply;
            lock (oLock)
            {
                reply = Transact(request, nFunc);
            }
            return reply ?? new byte[] { 0 };
        }

        private bool ReadRegisters(byte nFunc, ushort nAddr, ushort nCount, ref MODBUS_READPACKAGE pkg)
        {
            List<byte> request = new List<byte> { (byte)nStation, nFunc, (byte)(nAddr >> 8), (byte)nAddr, (byte)(nCount >> 8), (byte)nCount };
            byte[] reply;
            lock (oLock)
            {
                reply = Transact(request, nFunc);
            }
            int nErr = CheckReply(reply, nFunc);
            if (nErr == 0 && reply.Length != 5 + 2 * nCount)
                nErr = nErrFrame;
            if (nErr != 0)
            {
                pkg.nErrCode = nErr;
                pkg.bError = true;
                return true;
            }
            int[] nValues = new int[nCount];
            for (int i = 0; i < nCount; i++)
                nValues[i] = reply[3 + 2 * i] << 8 | reply[4 + 2 * i];
            pkg.nRegResult = nValues;
            pkg.nErrCode = 0;
            pkg.bError = false;
            return false;
        }

        private int CheckReply(byte[] reply, byte nFunc)
        {
            if (reply == null)
                return nErrFrame;
            if (reply.Length == 0)
                return nErrTimeout;
            if (reply.Length < 5 || Crc(reply, reply.Length - 2) != (reply[reply.Length - 2] | reply[reply.Length - 1] << 8))
                return nErrFrame;
            if (reply[0] != nStation)
                return nErrStation;
            if (reply[1] == (nFunc | 0x80))
                return nErrException;
            if (reply[1] != nFunc)
                return nErrFrame;
            return 0;
        }

        /// <summary>
        /// Sends the request with its CRC and collects the reply until it is complete or no byte
        /// comes within the timeout. Returns null when the port is not open or fails. The caller
        /// holds the lock.
        /// </summary>
        private byte[] Transact(List<byte> request, byte nFunc)
        {
            if (!IsOpen)
                return null;
            ushort crc = Crc(request.ToArray(), request.Count);
            request.Add((byte)crc);
            request.Add((byte)(crc >> 8));
            List<byte> reply = new List<byte>();
            try
            {
                port.DiscardInBuffer();
                port.Write(request.ToArray(), 0, request.Count);
                while (reply.Count < ReplyLength(reply, nFunc))
                    reply.Add((byte)port.ReadByte());
            }
            catch (TimeoutException)
            {
            }
            catch (Exception)
            {
                return null;
            }
            return reply.ToArray();
        }

        /// <summary>
        /// The length of the whole reply as far as its first bytes tell: 5 for an exception, 5 plus
        /// the byte count for a read and 8 for a write.
        /// </summary>
        private static int ReplyLength(List<byte> reply, byte nFunc)
        {
            if (reply.Count < 2 || (reply[1] & 0x80) != 0)
                return 5;
            if (nFunc == 3 || nFunc == 0x42)
                return reply.Count < 3 ? 3 : 5 + reply[2];
            return 8;
        }

        private ushort Crc(byte[] data, int nLength)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < nLength; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ nCRC);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
