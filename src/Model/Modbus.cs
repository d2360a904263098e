/*
 * Acts as a Modbus RTU master on one serial port, which is shared by every call and is null while
 * closed. OtworzPolaczenie must succeed first; otherwise every request returns PortNieJestOtwarty.
 * Each public function builds only the PDU (function code and data) and passes it to Transakcja.
 * Transakcja adds the address, appends the CRC through DopiszCRC, writes the request and reads a
 * reply whose length it works out from the reply's first three bytes. It then checks the CRC, the
 * address and the exception flag. Every outcome is reported as a ModbusResult, which
 * ModbusResultToString turns into text for the user.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace BrameRio.Model
{
    /// <summary>
    /// Master Modbus RTU na porcie szeregowym: ramki z CRC-16, funkcje 3, 6 i 17
    /// </summary>
    public class Modbus
    {
        /// <summary>
        /// SerialPort applies these timeouts to each Read or Write call separately, so a reply that
        /// arrives in pieces can take longer than 1000 ms in total.
        /// </summary>
        private const int Timeout = 1000;//ms, dla wysyłania i odbierania
        /// <summary>
        /// Size of the reply buffer that Transakcja allocates, and so the longest reply frame it
        /// can receive.
        /// </summary>
        private const int MaksDlugoscRamki = 256;

        private SerialPort port;

        /// <summary>
        /// Czy port szeregowy jest otwarty
        /// </summary>
        public bool CzyOtwarty
        {
            get { return port != null && port.IsOpen; }
        }

        /// <summary>
        /// Otwiera port: 8 bitów danych, bez parzystości, jeden bit stopu
        /// </summary>
        public ModbusResult OtworzPolaczenie(string nazwaPortu, int baudrate)
        {
            // Closes any earlier port first, so reopening with other settings releases the
            // previous handle.
            ZakonczPolaczenie();
            try
            {
                port = new SerialPort(nazwaPortu, baudrate, Parity.None, 8, StopBits.One);
                port.ReadTimeout = Timeout;
                port.WriteTimeout = Timeout;
                // If Open throws, port still holds the unopened object, so CzyOtwarty reports
                // false and requests return PortNieJestOtwarty.
                port.Open();
                return ModbusResult.OK;
            }
            catch (UnauthorizedAccessException ex) when (!(ex.InnerException is IOException))
            {
                // Port zajęty przez inną aplikację. System.IO.Ports na Linuksie zgłasza tym wyjątkiem
                // każde nieudane otwarcie, z błędem wejścia/wyjścia w środku: to błąd otwarcia portu.
                return ModbusResult.ZajetyMutex;
            }
            catch (Exception)
            {
                return ModbusResult.BladOtwarciaPortu;
            }
        }

        /// <summary>
        /// Zamyka port, jeżeli jest otwarty
        /// </summary>
        public void ZakonczPolaczenie()
        {
            if (port != null)
            {
                port.Close();
                // Setting port to null lets CzyOtwarty and a second call see that the port is
                // closed.
                port = null;
            }
        }

        /// <summary>
        /// Funkcja 3: odczyt ilosc rejestrów od adresu poczatek
        /// </summary>
        public ModbusResult ReadHoldingRegisters(byte adres, ushort poczatek, ushort ilosc, ref ushort[] rejestry)
        {
            byte[] odpowiedz;
            // The start address and the count go big-endian, e.g. poczatek 0x0102 and ilosc 2 give
            // the PDU 03 01 02 00 02.
            ModbusResult wynik = Transakcja(adres, new byte[] { 3, (byte)(poczatek >> 8), (byte)poczatek, (byte)(ilosc >> 8), (byte)ilosc }, out odpowiedz);
            if (wynik != ModbusResult.OK)
                return wynik;
            // Byte 2 is the byte count that sized the frame in Transakcja. It must be exactly two
            // bytes per register, e.g. 4 for 2 registers, or the data section can't be split into
            // ilosc registers.
            if (odpowiedz[2] != ilosc * 2)
                return ModbusResult.Blad;

            // rejestry must hold at least ilosc elements and is filled in place. Each register is
            // big-endian, e.g. bytes 0x12 0x34 give 0x1234.
            for (int i = 0; i < ilosc; i++)
                rejestry[i] = (ushort)((odpowiedz[3 + i * 2] << 8) | odpowiedz[4 + i * 2]);
            return ModbusResult.OK;
        }

        /// <summary>
        /// Funkcja 6: zapis jednego rejestru, sterownik odsyła echo zapytania
        /// </summary>
        public ModbusResult WriteSingleRegister(byte adres, ushort rejestr, ushort wartosc)
        {
            byte[] pdu = new byte[] { 6, (byte)(rejestr >> 8), (byte)rejestr, (byte)(wartosc >> 8), (byte)wartosc };
            byte[] odpowiedz;
            ModbusResult wynik = Transakcja(adres, pdu, out odpowiedz);
            if (wynik != ModbusResult.OK)
                return wynik;
            // The reply is compared with the request from byte 1 on (byte 1 against pdu[0] and so
            // on); Transakcja has already checked the address in byte 0.
            for (int i = 0; i < pdu.Length; i++)
            {
                if (odpowiedz[i + 1] != pdu[i])
                    return ModbusResult.Blad;
            }
            return ModbusResult.OK;
        }

        /// <summary>
        /// Funkcja 17 (0x11): identyfikator urządzenia to pierwszy bajt danych odpowiedzi
        /// </summary>
        public ModbusResult ReportServerID(byte adres, out int serverId)
        {
            // serverId stays 0 on every failure path.
            serverId = 0;
            byte[] odpowiedz;
            ModbusResult wynik = Transakcja(adres, new byte[] { 0x11 }, out odpowiedz);
            if (wynik != ModbusResult.OK)
                return wynik;
            // A byte count of 0 still gives a 5-byte frame with a valid CRC, so it is rejected
            // here before byte 3 is read.
            if (odpowiedz[2] < 1)
                return ModbusResult.Blad;

            // Only the first data byte is used; any further data bytes are ignored.
            serverId = odpowiedz[3];
            return ModbusResult.OK;
        }

        /// <summary>
        /// Opis wyniku komunikacji dla użytkownika
        /// </summary>
        public static string ModbusResultToString(ModbusResult wynik)
        {
            // Blad, and any value not listed, falls to the default text.
            switch (wynik)
            {
                case ModbusResult.OK: return "Poprawna komunikacja";
                case ModbusResult.BladOtwarciaPortu: return "Błąd otwarcia portu do komunikacji";
                case ModbusResult.PortNieJestOtwarty: return "Port nie jest otwarty";
                case ModbusResult.TimeoutWysylania: return "Timeout wysyłania";
                case ModbusResult.BladWysylania: return "Błąd wysyłania";
                case ModbusResult.TimeoutOdebrania: return "Timeout odebrania";
                case ModbusResult.BladOdbierania: return "Błąd odebrania";
                case ModbusResult.BladSprzetowy: return "Błąd sprzętowy";
                case ModbusResult.BladCRC: return "Błąd komunikacji (CRC)";
                case ModbusResult.BlednyAdresRejestru: return "Niepoprawny adres rejestru";
                case ModbusResult.BlednyAdresSterownika: return "Błąd adresu sterownika";
                case ModbusResult.BlednaWartosc: return "Niepoprawna wartość";
                case ModbusResult.BlednyKodFunkcji: return "Niepoprawny kod funkcji";
                case ModbusResult.ZajetyMutex: return "Zajęty port - komunikacja z inną aplikacją";
                default: return "Błąd";
            }
        }

        /// <summary>
        /// Wysyła zapytanie (adres, pdu, CRC) i odbiera całą odpowiedź ze sprawdzonym CRC i adresem
        /// </summary>
        private ModbusResult Transakcja(byte adres, byte[] pdu, out byte[] odpowiedz)
        {
            // The buffer is allocated before the port check, so the out value is never null;
            // callers read it only after an OK result.
            odpowiedz = new byte[MaksDlugoscRamki];
            if (!CzyOtwarty)
                return ModbusResult.PortNieJestOtwarty;

            // Three extra bytes: the address in front and two CRC bytes at the end, e.g. a 5-byte
            // function 3 PDU gives an 8-byte request.
            byte[] zapytanie = new byte[pdu.Length + 3];
            zapytanie[0] = adres;
            Array.Copy(pdu, 0, zapytanie, 1, pdu.Length);
            DopiszCRC(zapytanie);

            try
            {
                // Drops bytes left over from an earlier late or partial reply, so they are not
                // read as the start of this reply.
                port.DiscardInBuffer();
                port.Write(zapytanie, 0, zapytanie.Length);
            }
            catch (TimeoutException)
            {
                return ModbusResult.TimeoutWysylania;
            }
            catch (Exception)
            {
                return ModbusResult.BladWysylania;
            }

            // adres, funkcja i trzeci bajt (liczba bajtów danych lub kod wyjątku) wyznaczają długość ramki
            int odebrane = 0;
            int dlugosc = 3;
            try
            {
                // Read can return fewer bytes than requested, so the loop keeps adding until
                // dlugosc bytes are in. The first pass asks for at most 3, so odebrane reaches
                // exactly 3 once and the length is set only then.
                while (odebrane < dlugosc)
                {
                    odebrane += port.Read(odpowiedz, odebrane, dlugosc - odebrane);
                    if (odebrane == 3)
                    {
                        // An exception reply is address, function, code and CRC, which makes 5
                        // bytes. A function 6 echo is 8 bytes, because its byte 2 is the high byte
                        // of the register and not a count. Any other reply is 3 + count + 2, e.g.
                        // count 4 gives 9. A count above 251 makes the frame longer than the
                        // 256-byte buffer; Read then throws and the result is BladOdbierania.
                        if ((odpowiedz[1] & 0x80) != 0)
                            dlugosc = 5;
                        else if (odpowiedz[1] == 6)
                            dlugosc = 8;
                        else
                            dlugosc = 5 + odpowiedz[2];
                    }
                }
            }
            catch (TimeoutException)
            {
                return ModbusResult.TimeoutOdebrania;
            }
            catch (Exception)
            {
                return ModbusResult.BladOdbierania;
            }

            // The CRC covers everything except the last two bytes, which hold it low byte first.
            // It is checked before the address and the exception flag, so a damaged frame is never
            // read as a valid answer.
            if (ObliczCRC(odpowiedz, dlugosc - 2) != (odpowiedz[dlugosc - 2] | (odpowiedz[dlugosc - 1] << 8)))
                return ModbusResult.BladCRC;
            if (odpowiedz[0] != adres)
                return ModbusResult.BlednyAdresSterownika;
            if ((odpowiedz[1] & 0x80) != 0)
            {
                // Standard exception codes 1–4 get their own results; any other code gives the
                // generic Blad.
                switch (odpowiedz[2])
                {
                    case 1: return ModbusResult.BlednyKodFunkcji;
                    case 2: return ModbusResult.BlednyAdresRejestru;
                    case 3: return ModbusResult.BlednaWartosc;
                    case 4: return ModbusResult.BladSprzetowy;
                    default: return ModbusResult.Blad;
                }
            }
            return ModbusResult.OK;
        }

        /// <summary>
        /// Dopisuje CRC-16 Modbus na dwóch ostatnich bajtach ramki, młodszy bajt pierwszy
        /// </summary>
        internal static void DopiszCRC(byte[] ramka)
        {
            // The last two bytes are overwritten, so the frame must already have room for them, as
            // Transakcja's pdu.Length + 3 gives.
            ushort crc = ObliczCRC(ramka, ramka.Length - 2);
            ramka[ramka.Length - 2] = (byte)crc;
            ramka[ramka.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// CRC-16 Modbus (wielomian 0xA001, start 0xFFFF) z pierwszych dlugosc bajtów
        /// </summary>
        public static ushort ObliczCRC(byte[] dane, int dlugosc)
        {
            // Reflected CRC: each byte is XORed into the low bits, then eight right shifts follow,
            // each with an XOR by 0xA001 when the bit shifted out was 1. The low byte of the
            // result goes first on the line.
            ushort crc = 0xFFFF;
            for (int i = 0; i < dlugosc; i++)
            {
                crc ^= dane[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc = (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
