// Stand-in for the motor drive: serves Modbus RTU as a slave on the serial port named first on
// the command line, at 19200 baud, 8 data bits, even parity, 1 stop bit and station 1 unless
// --baud, --parity N|E|O, --stop 1|2 or --station say otherwise.
using System;
using System.IO.Ports;

namespace DriveStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args.Length % 2 == 0)
            {
                Console.Error.WriteLine("usage: DriveStandIn PORT [--baud N] [--parity N|E|O] [--stop 1|2] [--station N]");
                return 2;
            }
            int nBaud = 19200;
            Parity parity = Parity.Even;
            StopBits stopBits = StopBits.One;
            byte nStation = 1;
            for (int i = 1; i < args.Length; i += 2)
            {
                if (args[i] == "--baud")
                    nBaud = int.Parse(args[i + 1]);
                else if (args[i] == "--parity")
                    parity = args[i + 1] == "N" ? Parity.None : args[i + 1] == "O" ? Parity.Odd : Parity.Even;
                else if (args[i] == "--stop")
                    stopBits = args[i + 1] == "2" ? StopBits.Two : StopBits.One;
                else if (args[i] == "--station")
                    nStation = byte.Parse(args[i + 1]);
            }
            using (SerialPort port = new SerialPort(args[0], nBaud, parity, 8, stopBits))
            {
                port.Open();
                Console.WriteLine("Drive stand-in serving station " + nStation + " on " + args[0]);
                new Drive(nStation).Serve(port);
            }
            return 0;
        }
    }
}
