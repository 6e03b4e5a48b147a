// Stand-in for the motor drive, which cannot be had here: a Modbus RTU slave with an in-memory
// register map. Every address below 0xF000 reads back what was last written to it; the status
// block answers the run command register; function 0x42 answers the values the registers had at
// start. A frame for another station or with a bad CRC gets no answer.
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace DriveStandIn
{
    public class Drive
    {
        public const ushort nCommand = 25088;
        public const ushort nFreqSet = 25091;
        public const ushort nStatusFirst = 25344;
        public const ushort nStatusLast = 25379;
        public const ushort nFreqOut = 25345;
        public const int nRegCount = 0xF000;

        private readonly ushort[] regs = new ushort[nRegCount];
        private readonly ushort[] startRegs;
        private readonly byte nStation;

        public Drive(byte station)
        {
            nStation = station;
            startRegs = (ushort[])regs.Clone();
        }

        /// <summary>
        /// Answers requests on the open port until the port is closed.
        /// </summary>
        public void Serve(SerialPort port)
        {
            List<byte> frame = new List<byte>();
            port.ReadTimeout = 50;
            while (port.IsOpen)
            {
                int b;
                try
                {
                    b = port.ReadByte();
                }
                catch (TimeoutException)
                {
                    frame.Clear();
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                frame.Add((byte)b);
                if (frame.Count < RequestLength(frame))
                    continue;
                byte[] reply = Answer(frame.ToArray());
                frame.Clear();
                if (reply == null)
                    continue;
                try
                {
                    port.Write(reply, 0, reply.Length);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private static int RequestLength(List<byte> frame)
        {
            if (frame.Count < 2 || frame[1] != 16)
                return 8;
            return frame.Count < 7 ? 7 : 9 + frame[6];
        }

        /// <summary>
        /// The reply to one request frame, or null when none is due.
        /// </summary>
        public byte[] Answer(byte[] frame)
        {
            if (frame.Length < 4 || Crc(frame, frame.Length - 2) != (frame[frame.Length - 2] | frame[frame.Length - 1] << 8))
                return null;
            if (frame[0] != nStation)
                return null;
            byte nFunc = frame[1];
            int nAddr = frame[2] << 8 | frame[3];
            int nCount = frame.Length >= 6 ? frame[4] << 8 | frame[5] : 0;
            List<byte> reply = new List<byte> { nStation, nFunc };
            if (nFunc == 3 || nFunc == 0x42)
            {
                if (nCount < 1 || nCount > 127)
                    return Exception(nFunc, 3);
                if (nAddr + nCount > nRegCount)
                    return Exception(nFunc, 2);
                ushort[] source = nFunc == 3 ? regs : startRegs;
                reply.Add((byte)(2 * nCount));
                for (int i = 0; i < nCount; i++)
                {
                    reply.Add((byte)(source[nAddr + i] >> 8));
                    reply.Add((byte)source[nAddr + i]);
                }
            }
            else if (nFunc == 6 || nFunc == 0x41)
            {
                int nCode = Write(nAddr, (ushort)nCount);
                if (nCode != 0)
                    return Exception(nFunc, nCode);
                reply.AddRange(new[] { frame[2], frame[3], frame[4], frame[5] });
            }
            else if (nFunc == 16)
            {
                if (nCount < 1 || frame[6] != 2 * nCount || frame.Length != 9 + frame[6])
                    return Exception(nFunc, 3);
                for (int i = 0; i < nCount; i++)
                {
                    int nCode = Writable(nAddr + i);
                    if (nCode != 0)
                        return Exception(nFunc, nCode);
                }
                for (int i = 0; i < nCount; i++)
                    Write(nAddr + i, (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]));
                reply.AddRange(new[] { frame[2], frame[3], frame[4], frame[5] });
            }
            else
            {
                return Exception(nFunc, 1);
            }
            return WithCrc(reply);
        }

        private static int Writable(int nAddr)
        {
            if (nAddr >= nRegCount)
                return 2;
            if (nAddr >= nStatusFirst && nAddr <= nStatusLast)
                return 0x20;
            return 0;
        }

        /// <summary>
        /// Stores the value and returns 0, or returns the exception code that refuses it. The run
        /// command (bit 0 runs, bit 1 reverses) and the set frequency drive the status block.
        /// </summary>
        private int Write(int nAddr, ushort nValue)
        {
            int nCode = Writable(nAddr);
            if (nCode != 0)
                return nCode;
            regs[nAddr] = nValue;
            bool bRun = (regs[nCommand] & 1) != 0;
            regs[nStatusFirst] = (ushort)(bRun ? regs[nCommand] & 3 : 0);
            regs[nFreqOut] = bRun ? regs[nFreqSet] : (ushort)0;
            return 0;
        }

        private byte[] Exception(byte nFunc, int nCode)
        {
            return WithCrc(new List<byte> { nStation, (byte)(nFunc | 0x80), (byte)nCode });
        }

        private static byte[] WithCrc(List<byte> frame)
        {
            ushort crc = Crc(frame.ToArray(), frame.Count);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            return frame.ToArray();
        }

        private static ushort Crc(byte[] data, int nLength)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < nLength; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
