using BrameRio.Helpers;
using BrameRio.Properties;
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Management;

namespace BrameRio.Model
{
    /// <summary>
    /// Activation and demo-period checks. The activation code is derived from the first network
    /// adapter's MAC address, and demo dates are stored encrypted in the settings.
    /// </summary>
    public class Licencja
    {
        private Settings Konfiguracja = Settings.Default;
        private const int DlugoscMAC = 6;
        private const int DlugoscKodu = 4;

        public bool Waznosc;
        public string MAChash;

        private static readonly byte[] SALT = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f };
        
        /// <summary>
        /// Konstruktor klasy licencji
        /// </summary>
        public Licencja()
        {

        }

        /// <summary>
        /// Metoda sprawdza czy zapisany w settings Kod jest poprawnie wygenerowany
        /// </summary>
        /// <returns>True - oprogramowanie jest aktywowane</returns>
        public bool CzyAktywowany()
        {
            // A valid code is always 4 bytes written as 8 lowercase hex characters, so any other
            // length fails without reading the MAC.
            if (Konfiguracja.KodAktywacyjny.Length != 8) return false;

            string klucz = UtworzKlucz();

            // This is an ordinal string comparison, so a stored code in uppercase hex never
            // matches.
            if (UtworzKod(klucz) == Konfiguracja.KodAktywacyjny)
                return true;
            else return false;
        }

        /// <summary>
        /// Metoda zapamiętuje tuż po wpisaniu KEY
        /// </summary>
        /// <param name="kod">Wpisany przez administratora KEY</param>
        public void ZapamietajZeAktywowany(string kod)
        {
            Konfiguracja.KodAktywacyjny = kod;
            Konfiguracja.Save();
            // The code is not checked here. Callers must validate it with SprawdzKod first.
            Waznosc = true;
        }
        /// <summary>
        /// Metoda sprawdza wykorzystanie trybu demo
        /// </summary>
        /// <returns>Liczba pozostałych dni</returns>
        /// <remarks>W przypadku pojawienia się wyjątku będzie generowane -1</remarks>
        public int SprawdzWaznoscDemo()
        {
            //Zapis daty Installacji formularza jeżeli nie istnieje
            if (Konfiguracja.DataInst == "0")
            {
                // "0" marks a value that was never written. The stored value is DateTime.ToBinary,
                // encrypted and hex encoded.
                Konfiguracja.DataInst = Encrypt(DateTime.Now.ToBinary());
                Konfiguracja.Save();
            }

            // Any decrypt or parse failure returns -1, which callers must handle apart from 0
            // (demo expired).
            try
            {
                //Sprawdzenie czy data ostatniego uruchomienia jest rzeczywicista
                DateTime data_last = DateTime.FromBinary(Decrypt(Konfiguracja.DataRcnt));
                DateTime data_today;

                // Taking the later of the last run and now means setting the clock back does not
                // extend the demo.
                if (data_last > DateTime.Now) data_today = data_last;
                else data_today = DateTime.Now;

                //Przeliczenie upływających dni
                DateTime data_install = DateTime.FromBinary(Decrypt(Konfiguracja.DataInst));
                // TimeSpan.Days truncates. For example, 19.5 days left gives 19, and an expired
                // period gives a negative value, which is returned as 0.
                TimeSpan ts = data_install.AddDays(Constants.WaznoscDemo) - data_today;

                //Oddanie liczby dni
                if (ts.Days > 0) return ts.Days;
                return 0;
            }
            catch (Exception) { return -1; }
        }

        /// <summary>
        /// Zapisuje najnowsza datę uruchomienia jeżeli praca w trybie demo
        /// </summary>
        public void ZapamietajNajnowszaDateUruchomienia()
        {
            bool zapisz = false;
            // "0" means no run date has been saved yet.
            if (Konfiguracja.DataRcnt == "0") zapisz = true;
            else
            {
                try
                {
                    //Zapamiętaj najnowszą datę uruchomienia
                    if (DateTime.FromBinary(Decrypt(Konfiguracja.DataRcnt)) < DateTime.Now)
                        zapisz = true;
                }
                catch (Exception) { zapisz = true; }
            }

            if (zapisz)
            {
                Konfiguracja.DataRcnt = Encrypt(DateTime.Now.ToBinary());
                Konfiguracja.Save();
            }
        }

        /// <summary>
        /// Sprawdzenia czy podany kod KEY jest poprawny
        /// </summary>
        /// <param name="wpisanyKod">Dane wpisane przez administratora</param>
        /// <returns>True jeżeli poprawne dane</returns>
        public Boolean SprawdzKod(string klucz, string wpisanyKod)
        {
            // Non-hex input throws FormatException here. Since an odd trailing character is
            // dropped, 8 or 9 characters pass the length check, but only the exact 8-character
            // code matches below.
            byte[] bajtKod = StringToByteArray(wpisanyKod);
            if (bajtKod.Length != DlugoscKodu)
                return false;
            if (UtworzKod(klucz) == wpisanyKod)
                return true;
            return false;
        }

        /// <summary>
        /// Metoda pozyskuje adres fizyczny pierwszej (niezerowej) karty sieciowej
        /// </summary>
        /// <returns>Adres MAC</returns>
        private string PobierzAdresMAC()
        {
            ManagementClass ca = new ManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject o in ca.GetInstances())
                try
                {
                    o.Get();
                    // WMI gives colon-separated pairs, so removing the colons leaves 12 hex digits
                    // (6 bytes). Adapters that throw are skipped.
                    if (o["MacAddress"] != null) return o["MacAddress"].ToString().Replace(":", "");
                }
                catch (System.Exception) { }

            //Fake MAC, jeżeli nie znaleziono adresu Wystawiamy 112233445566
            return "112233445566";
        }
        /// <summary>
        /// Tworzenie Klucza do Algorytmu obliczania KEY
        /// </summary>
        /// <returns>Wygenerowany KLUCZ</returns>
        public string UtworzKlucz()
        {
            string mac = PobierzAdresMAC();
            // The 6 MAC bytes become one 8-byte DES block after padding, so the key is 16 hex
            // characters.
            byte[] macBajt = StringToByteArray(mac);

            //szyfrowanie MACa  
            byte[] macBajtHash = Encrypt(macBajt);
            return ByteArrayToString(macBajtHash);
        }
        /// <summary>
        /// Metoda generuje unikalny kod na podstawie klucza
        /// </summary>
        /// <param name="klucz_str">KLUCZ, metoda nie bierze pod uwagę czy MAC czy Klucz wysyłany telefonicznie</param>
        /// <returns></returns>
        private string UtworzKod(string klucz_str)
        {
            byte[] klucz_bajt = StringToByteArray(klucz_str);
            byte[] kod_bajt = new byte[] { 0x00, 0x00, 0x00, 0x00 };
            // XOR folds the key into 4 bytes, with byte i going to position i % 4. For an 8-byte
            // key, kod[0] = k0 ^ k4, kod[1] = k1 ^ k5, and so on.
            for (int i = 0; i < klucz_bajt.Length; i++)
            {
                int j = i % DlugoscKodu;
                kod_bajt[j] ^= klucz_bajt[i];
            }
            return ByteArrayToString(kod_bajt);
        }

        /// <summary>
        /// Konwersja Stringa do tablicy bajtów
        /// </summary>
        /// <param name="tekst">Tekst w zapisie HEX</param>
        /// <returns></returns>
        private byte[] StringToByteArray(string tekst)
        {
            // An odd trailing character is ignored, and non-hex pairs throw FormatException.
            int numberChars = tekst.Length / 2;
            byte[] bytes = new byte[numberChars];
            for (int i = 0; i < numberChars; i++)
                bytes[i] = byte.Parse(tekst.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            return bytes;
        }

        /// <summary>
        /// Matoda konwertuje tablice na HEX string
        /// </summary>
        /// <param name="array">Tablica bajtów</param>
        /// <returns></returns>
        private string ByteArrayToString(byte[] array)
        {
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
                hex.AppendFormat("{0:x2}", array[i]);
            return hex.ToString();
        }

        /// <summary>
        /// Metoda szyfruje wartość przez algorytm DES + sól
        /// </summary>
        /// <param name="liczba">Liczba np. DataBinarna do szyfrowania</param>
        /// <returns></returns>
        private string Encrypt(long liczba)
        {
            // 8 bytes from the long become 16 encrypted bytes after padding, so the string is 32
            // hex characters.
            byte[] tekst = BitConverter.GetBytes(liczba);
            byte[] zakodowane = Encrypt(tekst);
            StringBuilder hex = new StringBuilder(tekst.Length * 2);
            foreach (byte b in zakodowane)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }
        /// <summary>
        /// Metoda deszyfruje stringa wygenerowanego przez DES + sól do wartości liczbowej
        /// </summary>
        /// <param name="tekst">Zakodowany string np. data binarna</param>
        /// <returns></returns>
        private long Decrypt(string tekst)
        {
            int ile = tekst.Length; ile = ile / 2;
            byte[] zakodowane = new byte[ile];
            for (int i = 0; i < ile; i++)
                zakodowane[i] = byte.Parse(tekst.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

            // Only the first 8 decrypted bytes are read back as the long.
            return BitConverter.ToInt64(Decrypt(zakodowane), 0);
        }

        /// <summary>
        /// Funkcja szyfruje podaną tablicę algorytmem DES + SALT
        /// </summary>
        /// <param name="plain">Jawny tekst</param>
        /// <returns></returns>
        private byte[] Encrypt(byte[] plain)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // The key and IV come from one PBKDF2 stream: the first 8 bytes are the key and the
            // next 8 are the IV. Decrypt must derive them in the same order, or stored values can
            // no longer be read.
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes("PLACEHOLDER_PASSWORD", SALT);
            des.Key = pbkdf2.GetBytes(8);
            des.IV = pbkdf2.GetBytes(8);

            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);

            encStream.Write(plain, 0, plain.Length);
            // Close writes the final padded block. Reading ms before this would lose it.
            encStream.Close();

            return ms.ToArray();
        }

        /// <summary>
        /// Deszyfracja Tablicy
        /// </summary>
        /// <param name="cipher">Zakodowana tablica</param>
        /// <returns></returns>
        private byte[] Decrypt(byte[] cipher)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes("PLACEHOLDER_PASSWORD", SALT);
            des.Key = pbkdf2.GetBytes(8);
            des.IV = pbkdf2.GetBytes(8);

            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);

            encStream.Write(cipher, 0, cipher.Length);
            // Close checks and strips the padding. Bad input throws CryptographicException, which
            // the callers catch.
            encStream.Close();

            return ms.ToArray();
        }
    }
}
