// Stand-in for the SK3 compressor controller: a Modbus RTU slave on a serial port that answers
// functions 3, 6 and 17 from holding registers it keeps in memory.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using BrameRio.Model;

namespace SK3
{
    /// <summary>
    /// The controller's registers and its answers to the master. A request ends with a pause on
    /// the line; one with a wrong CRC or for another address gets no answer.
    /// </summary>
    public class SlaveSK3
    {
        public const byte ServerId = 0x20;
        private const int FrameGap = 20;//ms of silence that ends a request

        private readonly SerialPort port;
        private readonly byte address;
        private readonly ushort[] registers = new ushort[240];
        private Thread thread;
        private volatile bool running;

        public SlaveSK3(string portName, byte address, int baudrate)
        {
            this.address = address;
            port = new SerialPort(portName, baudrate, Parity.None, 8, StopBits.One);
            port.ReadTimeout = FrameGap;
            // Values every setter of SterownikSK3 accepts and the ordering rules pass.
            ushort[] configuration = { 60, 75, 4, 24, 30, 5, 12, 10, 0, 160, 0, 10, 10, 70, 65, 60, 55, 0, 0, 40 };
            Array.Copy(configuration, registers, configuration.Length);
            registers[33] = 1;
            registers[35] = 0x11;//S1 leads and has priority
            registers[112] = 65;//6.5 bar
            registers[113] = 0x01;//S1 runs
            for (int i = 0; i < 8; i++)
            {
                registers[200 + i * 5 + 4] = 0x09;//no daily shutdown
            }
        }

        public static bool IsRegister(int register)
        {
            return register <= 35 || (register >= 100 && register <= 114) || (register >= 200 && register <= 239);
        }

        public void SetRegister(int register, ushort value)
        {
            if (!IsRegister(register))
            {
                throw new ArgumentOutOfRangeException(nameof(register));
            }
            lock (registers)
            {
                registers[register] = value;
            }
        }

        public void Start()
        {
            port.Open();
            running = true;
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread?.Join();
            port.Close();
        }

        private void Serve()
        {
            List<byte> request = new List<byte>();
            byte[] buffer = new byte[256];
            while (running)
            {
                try
                {
                    int count = port.Read(buffer, 0, buffer.Length);
                    for (int i = 0; i < count; i++)
                    {
                        request.Add(buffer[i]);
                    }
                }
                catch (TimeoutException)
                {
                    if (request.Count > 0)
                    {
                        byte[] answer = Answer(request.ToArray());
                        request.Clear();
                        if (answer != null)
                        {
                            port.Write(answer, 0, answer.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The answer frame to a request frame, or null when there is none to give.
        /// </summary>
        private byte[] Answer(byte[] request)
        {
            int length = request.Length;
            if (length < 4 || request[0] != address
                || Modbus.ObliczCRC(request, length - 2) != (request[length - 2] | (request[length - 1] << 8)))
            {
                return null;
            }
            byte function = request[1];
            if (function == 0x11 && length == 4)
            {
                return Frame(function, 2, ServerId, 0xFF);
            }
            if ((function != 3 && function != 6) || length != 8)
            {
                return Frame((byte)(function | 0x80), 1);
            }
            int first = (request[2] << 8) | request[3];
            int value = (request[4] << 8) | request[5];
            lock (registers)
            {
                if (function == 6)
                {
                    if (!IsRegister(first))
                    {
                        return Frame(0x86, 2);
                    }
                    registers[first] = (ushort)value;
                    return Frame(6, request[2], request[3], request[4], request[5]);
                }
                if (value < 1 || value > 125)
                {
                    return Frame(0x83, 3);
                }
                byte[] data = new byte[1 + value * 2];
                data[0] = (byte)(value * 2);
                for (int i = 0; i < value; i++)
                {
                    if (!IsRegister(first + i))
                    {
                        return Frame(0x83, 2);
                    }
                    data[1 + i * 2] = (byte)(registers[first + i] >> 8);
                    data[2 + i * 2] = (byte)registers[first + i];
                }
                return Frame(3, data);
            }
        }

        private byte[] Frame(byte function, params byte[] data)
        {
            byte[] frame = new byte[data.Length + 4];
            frame[0] = address;
            frame[1] = function;
            Array.Copy(data, 0, frame, 2, data.Length);
            Modbus.DopiszCRC(frame);
            return frame;
        }
    }
}
