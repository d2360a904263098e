/*
 * Plays the device by hand on one end of a socat line while the master uses the other. The test
 * sees the master's exact request bytes and can feed it any answer, good or broken.
 */
using BrameRio.Model;
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using Xunit;

namespace BrameRio.Tests
{
    /// <summary>
    /// The master's frames on the line, with the test answering as the device.
    /// </summary>
    public sealed class RamkiModbusTests : IDisposable
    {
        private readonly LiniaSzeregowa linia = new LiniaSzeregowa();
        private readonly SerialPort urzadzenie;
        private readonly Modbus modbus = new Modbus();

        public RamkiModbusTests()
        {
            // A missing request makes the read throw after 3 s instead of hanging the test.
            urzadzenie = new SerialPort(linia.KoniecA, 9600) { ReadTimeout = 3000 };
            urzadzenie.Open();
            Assert.Equal(ModbusResult.OK, modbus.OtworzPolaczenie(linia.KoniecB, 9600));
        }

        public void Dispose()
        {
            modbus.ZakonczPolaczenie();
            urzadzenie.Close();
            linia.Dispose();
        }

        /// <summary>
        /// Reads registers 0..9 of device 1, answers with the given frame (its CRC computed unless
        /// given) and returns the master's result.
        /// </summary>
        private ModbusResult Odczyt(byte[] odpowiedz, out ushort[] rejestry, out byte[] zapytanie)
        {
            ushort[] odczytane = new ushort[10];
            // The master blocks until it gets an answer, so it runs on another task while this
            // thread answers.
            Task<ModbusResult> wynik = Task.Run(() => modbus.ReadHoldingRegisters(1, 0, 10, ref odczytane));
            zapytanie = new byte[8];
            // Read may return fewer bytes than asked, so it loops until all 8 request bytes are
            // in.
            for (int n = 0; n < zapytanie.Length; )
                n += urzadzenie.Read(zapytanie, n, zapytanie.Length - n);
            urzadzenie.Write(odpowiedz, 0, odpowiedz.Length);
            rejestry = odczytane;
            return wynik.Result;
        }

        private static byte[] ZCRC(params byte[] ramka)
        {
            byte[] pelna = new byte[ramka.Length + 2];
            Array.Copy(ramka, pelna, ramka.Length);
            Modbus.DopiszCRC(pelna);
            return pelna;
        }

        [Fact]
        public void ZapytanieIOdpowiedzWFormacieRTU()
        {
            // Address 1, function 3, 20 data bytes for the 10 registers; bytes 0x01 0x2C make
            // register 0 equal 0x012C = 300, and the rest stay 0.
            byte[] dane = new byte[23];
            dane[0] = 1;
            dane[1] = 3;
            dane[2] = 20;
            dane[3] = 0x01;
            dane[4] = 0x2C;

            ushort[] rejestry;
            byte[] zapytanie;
            Assert.Equal(ModbusResult.OK, Odczyt(ZCRC(dane), out rejestry, out zapytanie));

            // the well-known frame "read 10 registers from 0 of device 1", CRC low byte first
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, zapytanie);
            Assert.Equal(300, rejestry[0]);
        }

        [Fact]
        public void BlednaOdpowiedzJestOdrzucana()
        {
            ushort[] rejestry;
            byte[] zapytanie;
            byte[] zlyCRC = ZCRC(1, 0x83, 2);
            // Index 4 is the second CRC byte of the 5-byte frame, so flipping it leaves the CRC
            // wrong.
            zlyCRC[4] ^= 0xFF;

            Assert.Equal(ModbusResult.BladCRC, Odczyt(zlyCRC, out rejestry, out zapytanie));
            // A valid frame from address 2 answers a request to address 1.
            Assert.Equal(ModbusResult.BlednyAdresSterownika, Odczyt(ZCRC(2, 0x83, 2), out rejestry, out zapytanie));
            Assert.Equal(ModbusResult.BladSprzetowy, Odczyt(ZCRC(1, 0x83, 4), out rejestry, out zapytanie));
        }
    }
}
