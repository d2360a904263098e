/*
 * Keeps the settings and live status of a controller for up to four compressors as bindable
 * properties, and moves them to and from the device as Modbus holding registers.
 * PolaczZeSterownikiem opens the serial port named in Settings and checks the device's server ID;
 * the link must be open before any other call. The Odczytaj methods read register blocks, scale
 * them to bar and seconds, and assign them through the range-checking setters. The Zapisz methods
 * reverse that scaling and write registers one at a time, returning a count of failed writes.
 * Setters raise PropertyChanged for themselves and for each display property derived from them.
 */
using BrameRio.Helpers;
using BrameRio.Properties;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace BrameRio.Model
{
    public class SterownikSK3 : INotifyPropertyChanged
    {
        /// <summary>
        /// Settings supply the serial port, the baud rate and the Modbus unit id (cast to byte on
        /// every request), plus the compressor model names copied on each status read.
        /// </summary>
        Settings Konfiguracja = Settings.Default;
        /// <summary>
        /// The single Modbus link owned by this instance; every read and write below goes through
        /// it.
        /// </summary>
        Modbus modbus = new Modbus();

        /// <summary>
        /// Nullable fields stay null until first assigned. The setters cannot store null, because a
        /// lifted comparison with null is false and so throws, so null only means "never set".
        /// </summary>
        private double? _ProgZalaczania;
        private double? _ProgWylaczania;
        private int? _LiczbaSprezarek;
        private int? _CzasZmianySprezarkiWiodacej;
        private int? _ZalaczeniePomocniczePoCzasie;
        private double? _ProgPomocy;
        private int? _CzasOdciazenia;
        private int? _CzasRozruchu;
        /// <summary>
        /// Unlike the nullable settings, this field has no range check and starts at 0.
        /// </summary>
        private int _TrybPracy;
        private double? _ZakresPomiaru;
        /// <summary>
        /// A bit field: bits 0x01..0x08 back WiodacaS1..S4 and bits 0x10..0x80 back
        /// PriorytetS1..S4.
        /// </summary>
        private int _NumerSprezarkiWiodacej;
        /// <summary>
        /// Holds an offset below ProgZalaczania, not the absolute threshold that ProgKrytyczny
        /// exposes.
        /// </summary>
        private double? _ProgKrytyczny;
        private int? _ZalaczenieKrytycznePoCzasie;
        private double? _ProgP1;
        private double? _ProgP2;
        private double? _ProgP3;
        private double? _ProgP4;
        private int _FunkcjaDoba;
        private double? _ProgMinimum;
        /// <summary>
        /// These three collections run in parallel, with index i in each describing one of eight
        /// daily shutdown entries; the constructor fills all eight slots.
        /// </summary>
        private ObservableCollection<TimeSpan> _WylaczeniePoczatek = new ObservableCollection<TimeSpan>();
        private ObservableCollection<TimeSpan> _WylaczenieKoniec = new ObservableCollection<TimeSpan>();
        private ObservableCollection<int> _WylaczenieDzien = new ObservableCollection<int>();
        /// <summary>
        /// Each compressor object gets its number 1..4 here and is reused by every read, which
        /// updates its fields in place.
        /// </summary>
        private Sprezarka _S1 = new Sprezarka(1);
        private Sprezarka _S2 = new Sprezarka(2);
        private Sprezarka _S3 = new Sprezarka(3);
        private Sprezarka _S4 = new Sprezarka(4);
        private int _LicznikKaskady;
        private double _Cisnienie;
        private int _ZalaczoneSprezarki;
        private int _RejestrAlarmu;
        private bool _RotacjaSprezarekPomocniczych;
        private bool _ZalaczPomocZPriorytetem;

        /// <summary>
        /// Reports the state of the Modbus link, so callers can check it before reading or writing.
        /// </summary>
        public bool CzyOtwarty
        {
            get { return modbus.CzyOtwarty; }
        }

        /// <summary>
        /// Accepts 1.5 to 24.0. Out-of-range or null input throws ArgumentException before the
        /// field changes, so the old value stays and a binding can report the error.
        /// </summary>
        public double? ProgZalaczania
        {
            get { return _ProgZalaczania; }
            set 
            {
                if (value >= 1.5 && value <= 24.0)
                {
                    _ProgZalaczania = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 1,5 ... 24,0");
                }
            }
        }

        public double? ProgWylaczania
        {
            get { return _ProgWylaczania; }
            set 
            {
                if (value >= 1.5 && value <= 24.0)
                {
                    _ProgWylaczania = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 1,5 ... 24,0");
                }
            }
        }

        public int? LiczbaSprezarek
        {
            get { return _LiczbaSprezarek; }
            set 
            {
                if (value >= 2 && value <= 4)
                {
                    _LiczbaSprezarek = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 2...4");
                }
            }
        }

        /// <summary>
        /// Accepts 0 to 250. The value 0 is how ZmianaSprezarkiWiodacej represents "switched off".
        /// </summary>
        public int? CzasZmianySprezarkiWiodacej
        {
            get { return _CzasZmianySprezarkiWiodacej; }
            set
            {
                if (value >= 0 && value <= 250)
                {
                    _CzasZmianySprezarkiWiodacej = value;
                    NotifyPropertyChanged();
                    // ZmianaSprezarkiWiodacej is computed from this value, so it is re-notified as
                    // well.
                    NotifyPropertyChanged("ZmianaSprezarkiWiodacej");
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 2...250");
                }
            }
        }

        /// <summary>
        /// True whenever the time is not 0, which includes null because null != 0 is true. Setting
        /// true always stores 1, so a time of 30 becomes 1 and the real time must be entered
        /// afterwards.
        /// </summary>
        public bool ZmianaSprezarkiWiodacej
        {
            get 
            {
                return CzasZmianySprezarkiWiodacej != 0;
            }
            set
            {
                if (value == false)
                    CzasZmianySprezarkiWiodacej = 0;
                else
                    CzasZmianySprezarkiWiodacej = 1;
            }
        }

        /// <summary>
        /// Accepts 3 to 240 and is stored in register 4 without scaling.
        /// </summary>
        public int? ZalaczeniePomocniczePoCzasie
        {
            get { return _ZalaczeniePomocniczePoCzasie; }
            set 
            {
                if (value >= 3 && value <= 240)
                {
                    _ZalaczeniePomocniczePoCzasie = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 3...240");
                }
            }
        }

        /// <summary>
        /// Kept as an absolute pressure, but register 5 stores it as an offset below
        /// ProgWylaczania.
        /// </summary>
        public double? ProgPomocy
        {
            get { return _ProgPomocy; }
            set 
            {
                if (value >= 0.0 && value <= 24.0)
                {
                    _ProgPomocy = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 0,0 ... 24,0");
                }
            }
        }

        /// <summary>
        /// Accepts 5 to 1200. Register 6 holds this value divided by 5, so register values 1..240
        /// map onto the full range.
        /// </summary>
        public int? CzasOdciazenia
        {
            get { return _CzasOdciazenia; }
            set 
            {
                if (value >= 5 && value <= 1200)
                {
                    _CzasOdciazenia = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 5...1200");
                }
            }
        }

        /// <summary>
        /// Accepts 2 to 120 and is stored in register 7 without scaling.
        /// </summary>
        public int? CzasRozruchu
        {
            get { return _CzasRozruchu; }
            set 
            {
                if (value >= 2 && value <= 120)
                {
                    _CzasRozruchu = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 2...120");
                }
            }
        }

        /// <summary>
        /// No range check: any int is stored and written to register 8 as it is.
        /// </summary>
        public int TrybPracy
        {
            get { return _TrybPracy; }
            set 
            { 
                _TrybPracy = value;
                // wymuś odświeżenie
                NotifyPropertyChanged();
                // TrybPracyString is computed from this value, so it is re-notified as well.
                NotifyPropertyChanged("TrybPracyString");
            }
        }

        public string TrybPracyString
        {
            get
            {
                // Codes 0 to 3 map to the four mode names; any other code shows a single space.
                switch (TrybPracy)
                {
                    case 0:
                        return "Kaskadowy I";
                    case 1:
                        return "Kaskadowy II";
                    case 2:
                        return "Sekwencyjny I";
                    case 3:
                        return "Sekwencyjny II";
                    default:
                        return " ";
                }
            }
        }

        /// <summary>
        /// Accepts 8.0 to 25.0 and is stored in tenths in register 9.
        /// </summary>
        public double? ZakresPomiaru
        {
            get { return _ZakresPomiaru; }
            set 
            {
                if (value >= 8.0 && value <= 25.0)
                {
                    _ZakresPomiaru = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 8.0...25.0");
                }
            }
        }

        /// <summary>
        /// All eight flag properties read bits of this value, so every change re-notifies all of
        /// them.
        /// </summary>
        public int NumerSprezarkiWiodacej
        {
            get { return _NumerSprezarkiWiodacej; }
            set 
            {
                _NumerSprezarkiWiodacej = value;
                // wymuś odświeżenie
                NotifyPropertyChanged();
                NotifyPropertyChanged("PriorytetS1");
                NotifyPropertyChanged("PriorytetS2");
                NotifyPropertyChanged("PriorytetS3");
                NotifyPropertyChanged("PriorytetS4");
                NotifyPropertyChanged("WiodacaS1");
                NotifyPropertyChanged("WiodacaS2");
                NotifyPropertyChanged("WiodacaS3");
                NotifyPropertyChanged("WiodacaS4");
            }
        }

        /// <summary>
        /// Each flag setter goes through the NumerSprezarkiWiodacej setter, so a single toggle
        /// raises nine notifications. Example: 0x03 with PriorytetS1 set to true becomes 0x13.
        /// </summary>
        public bool PriorytetS1
        {
            get { return (NumerSprezarkiWiodacej & 0x10) != 0; }
            set { if (value) NumerSprezarkiWiodacej |= 0x10; else NumerSprezarkiWiodacej &= ~0x10; }
        }

        public bool PriorytetS2
        {
            get { return (NumerSprezarkiWiodacej & 0x20) != 0; }
            set { if (value) NumerSprezarkiWiodacej |= 0x20; else NumerSprezarkiWiodacej &= ~0x20; }
        }

        public bool PriorytetS3
        {
            get { return (NumerSprezarkiWiodacej & 0x40) != 0; }
            set { if (value) NumerSprezarkiWiodacej |= 0x40; else NumerSprezarkiWiodacej &= ~0x40; }
        }

        public bool PriorytetS4
        {
            get { return (NumerSprezarkiWiodacej & 0x80) != 0; }
            set { if (value) NumerSprezarkiWiodacej |= 0x80; else NumerSprezarkiWiodacej &= ~0x80; }
        }

        /// <summary>
        /// The four leader bits are independent, and nothing here prevents more than one from being
        /// set at once.
        /// </summary>
        public bool WiodacaS1
        {
            get { return (NumerSprezarkiWiodacej & 0x01) != 0; }
            set { if (value) NumerSprezarkiWiodacej |= 0x01; else NumerSprezarkiWiodacej &= ~0x01; }
        }

        public bool WiodacaS2
        {
            get { return (NumerSprezarkiWiodacej & 0x02) != 0; }
            set { if (value) NumerSprezarkiWiodacej |= 0x02; else NumerSprezarkiWiodacej &= ~0x02; }
        }

        public bool WiodacaS3
        {
            get { return (NumerSprezarkiWiodacej & 0x04) != 0; }
            set { if (value) NumerSprezarkiWiodacej |= 0x04; else NumerSprezarkiWiodacej &= ~0x04; }
        }

        public bool WiodacaS4
        {
            get { return (NumerSprezarkiWiodacej & 0x08) != 0; }
            set { if (value) NumerSprezarkiWiodacej |= 0x08; else NumerSprezarkiWiodacej &= ~0x08; }
        }

        /// <summary>
        /// The getter returns ProgZalaczania minus the stored offset, and the setter stores
        /// ProgZalaczania minus the given value. Example: ProgZalaczania 6.0, set 5.0, offset 1.0,
        /// get 5.0. If ProgZalaczania then becomes 7.0, get returns 6.0. A null ProgZalaczania
        /// makes both directions null, and the range check applies to the absolute value.
        /// </summary>
        public double? ProgKrytyczny
        {
            get { return ProgZalaczania - _ProgKrytyczny; }
            set 
            {
                if (value >= 0.0 && value <= 24.0)
                {
                    _ProgKrytyczny = ProgZalaczania - value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 0,0 ... 24,0");
                }
            }
        }

        /// <summary>
        /// Accepts 2 to 90 and is stored in register 12 without scaling.
        /// </summary>
        public int? ZalaczenieKrytycznePoCzasie
        {
            get { return _ZalaczenieKrytycznePoCzasie; }
            set 
            {
                if (value >= 2 && value <= 90)
                {
                    _ZalaczenieKrytycznePoCzasie = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 2...90");
                }
            }
        }

        /// <summary>
        /// P1 to P4 share the 0.0 to 24.0 range; their descending order is checked only by
        /// SprawdzZaleznosci.
        /// </summary>
        public double? ProgP1
        {
            get { return _ProgP1; }
            set 
            {
                if (value >= 0.0 && value <= 24.0)
                {
                    _ProgP1 = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 0,0 ... 24,0");
                }
            }
        }

        public double? ProgP2
        {
            get { return _ProgP2; }
            set 
            {
                if (value >= 0.0 && value <= 24.0)
                {
                    _ProgP2 = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 0,0 ... 24,0");
                }
            }
        }

        public double? ProgP3
        {
            get { return _ProgP3; }
            set 
            {
                if (value >= 0.0 && value <= 24.0)
                {
                    _ProgP3 = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 0,0 ... 24,0");
                }
            }
        }

        public double? ProgP4
        {
            get { return _ProgP4; }
            set 
            {
                if (value >= 0.0 && value <= 24.0)
                {
                    _ProgP4 = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 0,0 ... 24,0");
                }
            }
        }

        /// <summary>
        /// No range check. OdczytajRejestryInformacyjne uses it to choose the counter: 0 reads
        /// register 109, and any other value reads register 111.
        /// </summary>
        public int FunkcjaDoba
        {
            get { return _FunkcjaDoba; }
            set 
            {
                _FunkcjaDoba = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Accepts 1.0 to 20.0 and is stored in tenths in register 19.
        /// </summary>
        public double? ProgMinimum
        {
            get { return _ProgMinimum; }
            set 
            {
                if (value >= 1.0 && value <= 20.0)
                {
                    _ProgMinimum = value;
                    NotifyPropertyChanged();
                }
                else
                {
                    throw new ArgumentException("Poprawny zakres to 1,0 ... 20,0");
                }
            }
        }

        /// <summary>
        /// Replacing a collection raises no notification. The read and write loops index slots
        /// 0..7, so any replacement must hold at least eight entries.
        /// </summary>
        public ObservableCollection<TimeSpan> WylaczeniePoczatek
        {
            get { return _WylaczeniePoczatek; }
            set { _WylaczeniePoczatek = value; }
        }

        public ObservableCollection<TimeSpan> WylaczenieKoniec
        {
            get { return _WylaczenieKoniec; }
            set { _WylaczenieKoniec = value; }
        }

        public ObservableCollection<int> WylaczenieDzien
        {
            get { return _WylaczenieDzien; }
            set { _WylaczenieDzien = value; }
        }

        /// <summary>
        /// The setters swap the whole compressor object and notify, while the read methods only
        /// mutate the existing objects.
        /// </summary>
        public Sprezarka S1
        {
            get { return _S1; }
            set { _S1 = value; NotifyPropertyChanged();}
        }

        public Sprezarka S2
        {
            get { return _S2; }
            set { _S2 = value; NotifyPropertyChanged(); }
        }

        public Sprezarka S3
        {
            get { return _S3; }
            set { _S3 = value; NotifyPropertyChanged(); }
        }

        public Sprezarka S4
        {
            get { return _S4; }
            set { _S4 = value; NotifyPropertyChanged(); }
        }

        public int LicznikKaskady
        {
            get { return _LicznikKaskady; }
            set { _LicznikKaskady = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// CisnienieString is computed from this value, so it is re-notified as well.
        /// </summary>
        public double Cisnienie
        {
            get { return _Cisnienie; }
            set { _Cisnienie = value; NotifyPropertyChanged(); NotifyPropertyChanged("CisnienieString"); }
        }

        /// <summary>
        /// When bit 0x0001 of RejestrAlarmu is set, "BRAK" is shown instead of the number.
        /// Otherwise double.ToString uses the current culture, so 6.5 shows as "6,5" under a Polish
        /// culture.
        /// </summary>
        public string CisnienieString
        {
            get
            {
                // jeżeli alarm czujnika ciśnienia to wyświetlamy BRAK
                if ((RejestrAlarmu & 0x0001) == 0)
                {
                    return Cisnienie.ToString();
                }
                else
                {
                    return "BRAK";
                }
            }
        }

        public int ZalaczoneSprezarki
        {
            get { return _ZalaczoneSprezarki; }
            set { _ZalaczoneSprezarki = value; NotifyPropertyChanged();}
        }

        public int RejestrAlarmu
        {
            get { return _RejestrAlarmu; }
            // StatusString, KolorPomiaru and CisnienieString are computed from this register, so
            // they are re-notified here.
            set { _RejestrAlarmu = value; NotifyPropertyChanged(); NotifyPropertyChanged("StatusString"); NotifyPropertyChanged("KolorPomiaru"); NotifyPropertyChanged("CisnienieString"); }
        }

        /// <summary>
        /// Bit 0x0002 is tested before 0x0010, so if both are set the first message wins; if
        /// neither is set the text is "Praca".
        /// </summary>
        public string StatusString
        {
            get 
            {
                if ((RejestrAlarmu & 0x0002) != 0)
                    return "Zdalna blokada sterownika";
                else if ((RejestrAlarmu & 0x0010) != 0)
                    return "Wyłączenie dobowe";
                else
                    return "Praca";
            }
        }

        /// <summary>
        /// A new brush is created on every get. It is red when bit 0x0001 or bit 0x0008 is set, and
        /// transparent otherwise.
        /// </summary>
        public SolidColorBrush KolorPomiaru
        {
            get
            {
                // alarm ciśnienia lub temperatury -> pomiar na czerwono
                if (((RejestrAlarmu & 0x0001) != 0) || ((RejestrAlarmu & 0x0008) != 0))
                    return new SolidColorBrush(Colors.Red);
                else
                    return new SolidColorBrush(Colors.Transparent);
            }
        }

        public bool RotacjaSprezarekPomocniczych
        {
            get { return _RotacjaSprezarekPomocniczych; }
            set { _RotacjaSprezarekPomocniczych = value; NotifyPropertyChanged();}
        }

        public bool ZalaczPomocZPriorytetem
        {
            get { return _ZalaczPomocZPriorytetem; }
            set { _ZalaczPomocZPriorytetem = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Creates the eight zeroed shutdown entries, so the indexed assignments in
        /// OdczytajWylaczeniaDobowe and the reads in ZapiszWylaczeniaDobowe work before any data
        /// has come in.
        /// </summary>
        public SterownikSK3()
        {
            for (int i = 0; i < 8; i++)
            {
                WylaczeniePoczatek.Add(new TimeSpan());
                WylaczenieKoniec.Add(new TimeSpan());
                WylaczenieDzien.Add(0);
            }
        }

        /// <summary>
        /// Has three outcomes: the port fails to open, the ID request fails, or the ID does not
        /// match. Both failures after the port opens close it again, so a failed attempt leaves no
        /// open link. Wiadomosc is set on every path.
        /// </summary>
        public bool PolaczZeSterownikiem(out string Wiadomosc)
        {
            // spróbuj otworzyć port szeregowy
            ModbusResult result = modbus.OtworzPolaczenie(Konfiguracja.PortSzeregowy, Konfiguracja.Baudrate);
            if(result != ModbusResult.OK)
            {
                Wiadomosc = "Błąd otwarcia portu szeregowego";
                return false;
            }

            int ServerID;
            // port szeregowy został otworzony, sprawdź czy odpowiada sterownik SK3
            result = modbus.ReportServerID((byte)Konfiguracja.IDmodbus, out ServerID);
            if (result != ModbusResult.OK)
            {
                modbus.ZakonczPolaczenie();
                Wiadomosc = "Wystąpił błąd w komunikacji z urządzeniem: " + Modbus.ModbusResultToString(result);
                return false;
            }
            else
            {
                // czy odpowiedziało SK3?
                if (ServerID == Constants.SK3ID)
                {
                    // tak
                    Wiadomosc = "Połączono ze sterownikiem";
                    return true;
                }
                else
                {
                    // nie
                    modbus.ZakonczPolaczenie();
                    Wiadomosc = "Podłączone urządzenie nie jest sterownikiem SK3 firmy Cylatix";
                    return false;
                }
            }
        }


        public void ZakonczPolaczenie()
        {
            modbus.ZakonczPolaczenie();
        }

        /// <summary>
        /// Reads registers 0-9, 10-19 and 33-35 in three requests and returns the first failing
        /// code before any property changes. Registers 20-32 are never requested. A device value
        /// outside a setter's range throws ArgumentException out of this method, leaving only the
        /// earlier properties updated.
        /// </summary>
        public ModbusResult OdczytajRejestryKonfiguracyjne()
        {
            ModbusResult Wynik;
            ushort[] Rejestry = new ushort[36];
            ushort[] Tmp_10 = new ushort[10];
            ushort[] Tmp_10_2 = new ushort[10];
            ushort[] Tmp_3 = new ushort[3];

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 0, 10, ref Tmp_10);
            if (Wynik != ModbusResult.OK)
                return Wynik;

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 10, 10, ref Tmp_10_2);
            if (Wynik != ModbusResult.OK)
                return Wynik;

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 33, 3, ref Tmp_3);
            if (Wynik != ModbusResult.OK)
                return Wynik;

            // The three blocks are merged into a 36-element buffer at their own addresses, so
            // Rejestry[n] is register n and the unread slots stay zero.
            Array.Copy(Tmp_10, 0, Rejestry, 0, 10);
            Array.Copy(Tmp_10_2, 0, Rejestry, 10, 10);
            Array.Copy(Tmp_3, 0, Rejestry, 33, 3);

            // Pressures are stored in tenths of a bar, so a register value of 65 becomes 6.5.
            ProgZalaczania = Rejestry[0] / 10.0;
            ProgWylaczania = Rejestry[1] / 10.0;
            LiczbaSprezarek = Rejestry[2];
            CzasZmianySprezarkiWiodacej = Rejestry[3];
            ZalaczeniePomocniczePoCzasie = Rejestry[4];
            // Must run after ProgWylaczania is assigned. Example: ProgWylaczania 8.0 and register
            // 5 = 10 give 7.0.
            ProgPomocy = ProgWylaczania - Rejestry[5] / 10.0;
            // Example: a register value of 12 becomes 60.
            CzasOdciazenia = Rejestry[6] * 5;
            CzasRozruchu = Rejestry[7];
            TrybPracy = Rejestry[8];
            ZakresPomiaru = Rejestry[9] / 10.0;
            // The setter stores ProgZalaczania minus this argument, so the kept offset equals
            // register 11 / 10. Example: ProgZalaczania 6.0 and register 11 = 10 give a value of
            // 5.0 and an offset of 1.0. Must follow the ProgZalaczania assignment.
            ProgKrytyczny = ProgZalaczania - Rejestry[11] / 10.0;
            ZalaczenieKrytycznePoCzasie = Rejestry[12];
            ProgP1 = Rejestry[13] / 10.0;
            ProgP2 = Rejestry[14] / 10.0;
            ProgP3 = Rejestry[15] / 10.0;
            ProgP4 = Rejestry[16] / 10.0;
            FunkcjaDoba = Rejestry[18];
            ProgMinimum = Rejestry[19] / 10.0;
            // Convert.ToBoolean treats any nonzero register as true.
            RotacjaSprezarekPomocniczych = Convert.ToBoolean(Rejestry[33]);
            ZalaczPomocZPriorytetem = Convert.ToBoolean(Rejestry[34]);
            // Only the low byte of register 35 is kept; its bits have the same meaning as the
            // eight flag properties.
            NumerSprezarkiWiodacej = Rejestry[35] & 0xFF;
            // The compressor objects receive copies of the bits only here, so later changes
            // through WiodacaSx or PriorytetSx do not reach them until the next read.
            S1.Wiodaca = (NumerSprezarkiWiodacej & 0x01) != 0 ? true : false;
            S2.Wiodaca = (NumerSprezarkiWiodacej & 0x02) != 0 ? true : false;
            S3.Wiodaca = (NumerSprezarkiWiodacej & 0x04) != 0 ? true : false;
            S4.Wiodaca = (NumerSprezarkiWiodacej & 0x08) != 0 ? true : false;
            S1.Priorytet = (NumerSprezarkiWiodacej & 0x10) != 0 ? true : false;
            S2.Priorytet = (NumerSprezarkiWiodacej & 0x20) != 0 ? true : false;
            S3.Priorytet = (NumerSprezarkiWiodacej & 0x40) != 0 ? true : false;
            S4.Priorytet = (NumerSprezarkiWiodacej & 0x80) != 0 ? true : false;

            // S1 and S2 are never hidden, because LiczbaSprezarek is at least 2.
            S3.Widocznosc = (LiczbaSprezarek >= 3) ? Visibility.Visible : Visibility.Collapsed;
            S4.Widocznosc = (LiczbaSprezarek >= 4) ? Visibility.Visible : Visibility.Collapsed;

            return Wynik;
        }

        /// <summary>
        /// Reads registers 100-109 and 110-114, so Rejestry[k] is register 100 + k. It relies on
        /// FunkcjaDoba from an earlier configuration read, and returns the first failing code
        /// before anything changes.
        /// </summary>
        public ModbusResult OdczytajRejestryInformacyjne()
        {
            ModbusResult Wynik;
            ushort[] Rejestry = new ushort[15];
            ushort[] Tmp_10 = new ushort[10];
            ushort[] Tmp_5 = new ushort[5];

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 100, 10, ref Tmp_10);
            if (Wynik != ModbusResult.OK)
                return Wynik;

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 110, 5, ref Tmp_5);
            if (Wynik != ModbusResult.OK)
                return Wynik;

            Array.Copy(Tmp_10, 0, Rejestry, 0, 10);
            Array.Copy(Tmp_5, 0, Rejestry, 10, 5);

            // Only the odd registers 101, 103, 105 and 107 are used as the compressors' work
            // counters.
            S1.LicznikPracy = Rejestry[1];
            S2.LicznikPracy = Rejestry[3];
            S3.LicznikPracy = Rejestry[5];
            S4.LicznikPracy = Rejestry[7];
            if (FunkcjaDoba == 0)
                LicznikKaskady = Rejestry[9];
            else
                LicznikKaskady = Rejestry[11];
            // Pressure comes in tenths of a bar, so 72 becomes 7.2.
            Cisnienie = Rejestry[12] / 10.0;
            ZalaczoneSprezarki = Rejestry[13];
            // Assigned before the per-compressor statuses below. For compressor n (bit n-1), bit
            // 0x1000<<(n-1) gives Alarm, otherwise bit 0x0100<<(n-1) gives BrakPotwierdzenia,
            // otherwise its bit in ZalaczoneSprezarki gives Praca, otherwise Postoj. Example:
            // alarm 0x0200 with running 0x0003 gives S1 Praca and S2 BrakPotwierdzenia.
            RejestrAlarmu = Rejestry[14];

            // S1
            if((RejestrAlarmu & 0x1000) != 0)
                S1.Status = StatusSprezarki.Alarm;
            else if ((RejestrAlarmu & 0x0100) != 0)
                S1.Status = StatusSprezarki.BrakPotwierdzenia;
            else if ((ZalaczoneSprezarki & 0x0001) != 0)
                S1.Status = StatusSprezarki.Praca;
            else
                S1.Status = StatusSprezarki.Postoj;

            // S2
            if ((RejestrAlarmu & 0x2000) != 0)
                S2.Status = StatusSprezarki.Alarm;
            else if ((RejestrAlarmu & 0x0200) != 0)
                S2.Status = StatusSprezarki.BrakPotwierdzenia;
            else if ((ZalaczoneSprezarki & 0x0002) != 0)
                S2.Status = StatusSprezarki.Praca;
            else
                S2.Status = StatusSprezarki.Postoj;

            // S3
            if ((RejestrAlarmu & 0x4000) != 0)
                S3.Status = StatusSprezarki.Alarm;
            else if ((RejestrAlarmu & 0x0400) != 0)
                S3.Status = StatusSprezarki.BrakPotwierdzenia;
            else if ((ZalaczoneSprezarki & 0x0004) != 0)
                S3.Status = StatusSprezarki.Praca;
            else
                S3.Status = StatusSprezarki.Postoj;

            // S4
            if ((RejestrAlarmu & 0x8000) != 0)
                S4.Status = StatusSprezarki.Alarm;
            else if ((RejestrAlarmu & 0x0800) != 0)
                S4.Status = StatusSprezarki.BrakPotwierdzenia;
            else if ((ZalaczoneSprezarki & 0x0008) != 0)
                S4.Status = StatusSprezarki.Praca;
            else
                S4.Status = StatusSprezarki.Postoj;

            // Model names come from local Settings rather than the device, and are copied again on
            // every status read.
            S1.Model = Konfiguracja.ModelS1;
            S2.Model = Konfiguracja.ModelS2;
            S3.Model = Konfiguracja.ModelS3;
            S4.Model = Konfiguracja.ModelS4;

            return Wynik;
        }

        /// <summary>
        /// Reads registers 200-239 in four 10-register requests. Each of the eight entries takes
        /// five registers: start hour, start minute, end hour and end minute, each in BCD, then the
        /// day code. The first failing request returns before any entry changes.
        /// </summary>
        public ModbusResult OdczytajWylaczeniaDobowe()
        {
            ModbusResult Wynik;
            ushort[] Wylaczenia = new ushort[40];
            ushort[] Tmp_10_1 = new ushort[10];
            ushort[] Tmp_10_2 = new ushort[10];
            ushort[] Tmp_10_3 = new ushort[10];
            ushort[] Tmp_10_4 = new ushort[10];

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 200, 10, ref Tmp_10_1);
            if (Wynik != ModbusResult.OK)
                return Wynik;

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 210, 10, ref Tmp_10_2);
            if (Wynik != ModbusResult.OK)
                return Wynik;

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 220, 10, ref Tmp_10_3);
            if (Wynik != ModbusResult.OK)
                return Wynik;

            Wynik = modbus.ReadHoldingRegisters((byte)Konfiguracja.IDmodbus, 230, 10, ref Tmp_10_4);
            if (Wynik != ModbusResult.OK)
                return Wynik;


            Array.Copy(Tmp_10_1, 0, Wylaczenia, 0, 10);
            Array.Copy(Tmp_10_2, 0, Wylaczenia, 10, 10);
            Array.Copy(Tmp_10_3, 0, Wylaczenia, 20, 10);
            Array.Copy(Tmp_10_4, 0, Wylaczenia, 30, 10);

            int j = 0;
            for (int i = 0; i < 8; i++)
            {
                int GodzinaPocz, GodzinaKon;

                // pierwsze dwa rejestry to godzina i minuta rozpoczęcia wyłączenia dobowego
                GodzinaPocz = BCDtoInt(Wylaczenia[j++]);
                GodzinaKon = BCDtoInt(Wylaczenia[j++]);
                WylaczeniePoczatek[i] = new TimeSpan(GodzinaPocz, GodzinaKon, 0);

                // kolejne dwa rejestry to godzina i minuta zakończenia wyłączenia dobowego
                GodzinaPocz = BCDtoInt(Wylaczenia[j++]);
                GodzinaKon = BCDtoInt(Wylaczenia[j++]);
                WylaczenieKoniec[i] = new TimeSpan(GodzinaPocz, GodzinaKon, 0);

                // piąty rejestr to dzień wyłączenia dobowego
                ushort Wartosc = Wylaczenia[j++];
                // Day code 0x09 is shown as 0, and ZapiszWylaczeniaDobowe turns 0 or -1 back into
                // 0x09, so both directions agree.
                if (Wartosc == 0x09)
                    WylaczenieDzien[i] = 0x00;
                else
                    WylaczenieDzien[i] = Wartosc;
            }

            return Wynik;
        }

        /// <summary>
        /// Builds the same 36-register image that the read uses, then writes registers 0-19 (except
        /// 10 and 17) and 33-35 one at a time. Each write gets one immediate retry. It does not
        /// stop at a failure and returns how many registers failed both tries, with 0 meaning every
        /// register was written.
        /// </summary>
        public int ZapiszRejestryKonfiguracyjne()
        {
            int BledneZapisy = 0;
            ushort[] Rejestry = new ushort[36];

            Array.Clear(Rejestry, 0, Rejestry.Length);

            // A double? passes through Convert's object overload: a number is rounded to the
            // nearest integer rather than truncated, which absorbs floating error such as
            // 64.99999, and a null becomes 0.
            Rejestry[0] = Convert.ToUInt16(ProgZalaczania * 10.0);
            Rejestry[1] = Convert.ToUInt16(ProgWylaczania * 10.0);
            // Casting a null int? to ushort throws InvalidOperationException, so the integer
            // settings must all be set.
            Rejestry[2] = (ushort)LiczbaSprezarek;
            Rejestry[3] = (ushort)CzasZmianySprezarkiWiodacej;
            Rejestry[4] = (ushort)ZalaczeniePomocniczePoCzasie;
            // This reverses the read offset: 8.0 - 7.0 = 1.0, which writes 10.
            Rejestry[5] = Convert.ToUInt16((ProgWylaczania - ProgPomocy) * 10);
            // Integer division drops the remainder, so 62 is written as 12 and reads back as 60.
            Rejestry[6] = Convert.ToUInt16(CzasOdciazenia / 5);
            Rejestry[7] = (ushort)CzasRozruchu;
            Rejestry[8] = (ushort)TrybPracy;
            Rejestry[9] = Convert.ToUInt16(ZakresPomiaru * 10.0);
            // This difference equals the stored offset, so register 11 round-trips unchanged.
            Rejestry[11] = Convert.ToUInt16((ProgZalaczania - ProgKrytyczny) * 10);
            Rejestry[12] = (ushort)ZalaczenieKrytycznePoCzasie;
            Rejestry[13] = Convert.ToUInt16(ProgP1 * 10.0);
            Rejestry[14] = Convert.ToUInt16(ProgP2 * 10.0);
            Rejestry[15] = Convert.ToUInt16(ProgP3 * 10.0);
            Rejestry[16] = Convert.ToUInt16(ProgP4 * 10.0);
            Rejestry[18] = (ushort)FunkcjaDoba;
            Rejestry[19] = Convert.ToUInt16(ProgMinimum * 10.0);
            Rejestry[33] = Convert.ToUInt16(RotacjaSprezarekPomocniczych);
            Rejestry[34] = Convert.ToUInt16(ZalaczPomocZPriorytetem);
            // The full bit field is written, with the upper byte of the register always 0.
            Rejestry[35] = (ushort)NumerSprezarkiWiodacej;

            // od razu sprawdzamy każdy rejestr i próbujemy go zapisać od razu ponownie jeżeli zapis się nie powiedzie
            for (int i = 0; i < 20; i++)
            {
                // Registers 10 and 17 are neither read into properties nor written, so the device
                // keeps its own values.
                if ((i == 10) || (i == 17)) // rejestrów 10. i 17. nie zapisujemy
                    continue;
                if(modbus.WriteSingleRegister((byte)Konfiguracja.IDmodbus, (ushort)i, Rejestry[i]) != ModbusResult.OK)
                {
                    if (modbus.WriteSingleRegister((byte)Konfiguracja.IDmodbus, (ushort)i, Rejestry[i]) != ModbusResult.OK)
                        BledneZapisy++;
                }
            }

            for (int i = 33; i < 36; i++)
            {
                if (modbus.WriteSingleRegister((byte)Konfiguracja.IDmodbus, (ushort)i, Rejestry[i]) != ModbusResult.OK)
                {
                    if (modbus.WriteSingleRegister((byte)Konfiguracja.IDmodbus, (ushort)i, Rejestry[i]) != ModbusResult.OK)
                        BledneZapisy++;
                }
            }

            return BledneZapisy;
        }

        /// <summary>
        /// Writes all 40 registers 200-239 from the eight entries. Unlike the configuration write
        /// there is no retry: each failure is counted and the loop continues.
        /// </summary>
        public int ZapiszWylaczeniaDobowe()
        {
            int BledneZapisy = 0;
            ushort[] Wylaczenia = new ushort[40];

            Array.Clear(Wylaczenia, 0, Wylaczenia.Length);

            for (int i = 0; i < 8; i++)
            {
                ushort Dzien = 0;
                // Both 0 and -1 are sent as day code 0x09, the same code the read maps back to 0.
                if ((WylaczenieDzien[i] == -1) || (WylaczenieDzien[i] == 0))
                    Dzien = 0x09;
                else
                    Dzien = (ushort)WylaczenieDzien[i];

                // TimeSpan.Hours is 0-23 and Minutes is 0-59, so each value fits in two BCD
                // digits; 17:45 becomes 0x17 and 0x45.
                Wylaczenia[(i * 5)] = (ushort)IntToBCD(WylaczeniePoczatek[i].Hours);
                Wylaczenia[(i * 5) + 1] = (ushort)IntToBCD(WylaczeniePoczatek[i].Minutes);
                Wylaczenia[(i * 5) + 2] = (ushort)IntToBCD(WylaczenieKoniec[i].Hours);
                Wylaczenia[(i * 5) + 3] = (ushort)IntToBCD(WylaczenieKoniec[i].Minutes);
                Wylaczenia[(i * 5) + 4] = Dzien;
            }

            for (int i = 0; i < Wylaczenia.Length; i++)
            {
                if (modbus.WriteSingleRegister((byte)Konfiguracja.IDmodbus, (ushort)(200 + i), Wylaczenia[i]) != ModbusResult.OK)
                {
                    BledneZapisy++;
                }
            }

            return BledneZapisy;
        }

        /// <summary>
        /// Checks the rules in order, and the first one that fails sets the message and returns
        /// false. Because a lifted comparison with null is false, null values pass every rule, so
        /// CzyWlasnosciSaNiepuste is needed to rule them out.
        /// </summary>
        public bool SprawdzZaleznosci(out string Wiadomosc)
        {
            bool Wynik = false;

            // The 0.1 margins require a gap of at least 0.1 bar: ProgZalaczania 6.0 with
            // ProgWylaczania 6.05 fails.
            if (ProgZalaczania > ProgWylaczania - 0.1)
                Wiadomosc = "Próg załączania musi być mniejszy niż Próg wyłączania";
            else if (ProgPomocy < ProgWylaczania - 3.0)
                Wiadomosc = "Próg pomocy musi być większy niż (Próg wyłączania - 3.0 bar)";
            else if (ProgPomocy > ProgWylaczania - 0.1)
                Wiadomosc = "Próg pomocy musi być mniejszy niż Próg wyłączania";
            else if (ProgKrytyczny < ProgZalaczania - 5.0)
                Wiadomosc = "Próg krytyczny musi być większy niż (Próg załączania - 5.0 bar)";
            else if (ProgKrytyczny > ProgZalaczania - 0.1)
                Wiadomosc = "Próg krytyczny musi być mniejszy niż (Próg załączania - 0.1 bar)";
            else if (ProgP1 > ProgWylaczania - 0.1)
                Wiadomosc = "Próg P1 musi być mniejszy niż Próg wyłączania";
            else if (ProgP2 > ProgP1 - 0.1)
                Wiadomosc = "Próg P2 musi być mniejszy niż Próg P1";
            else if (ProgP3 > ProgP2 - 0.1)
                Wiadomosc = "Próg P3 musi być mniejszy niż Próg P2";
            else if (ProgP4 > ProgP3 - 0.1)
                Wiadomosc = "Próg P4 musi być mniejszy niż Próg P3";
            // wszystko OK
            else
            {
                Wiadomosc = "";
                Wynik = true;
            }
           
            return Wynik;
        }

        /// <summary>
        /// Checks the sixteen nullable settings; the non-nullable ones (TrybPracy, FunkcjaDoba and
        /// the flag properties) always hold a value. ProgKrytyczny is also null whenever
        /// ProgZalaczania is.
        /// </summary>
        public bool CzyWlasnosciSaNiepuste()
        {
            if (LiczbaSprezarek == null)
                return false;
            if (CzasZmianySprezarkiWiodacej == null)
                return false;
            if (ZalaczeniePomocniczePoCzasie == null)
                return false;
            if (ZalaczenieKrytycznePoCzasie == null)
                return false;
            if (CzasRozruchu == null)
                return false;
            if (CzasOdciazenia == null)
                return false;
            if (ZakresPomiaru == null)
                return false;
            if (ProgZalaczania == null)
                return false;
            if (ProgWylaczania == null)
                return false;
            if (ProgPomocy == null)
                return false;
            if (ProgKrytyczny == null)
                return false;
            if (ProgMinimum == null)
                return false;
            if (ProgP1 == null)
                return false;
            if (ProgP2 == null)
                return false;
            if (ProgP3 == null)
                return false;
            if (ProgP4 == null)
                return false;
            return true;
        }

        /// <summary>
        /// Handles two decimal digits only, so inputs 0-99 are valid; 45 becomes 0x45.
        /// </summary>
        int IntToBCD(int liczba)
        {
            return (liczba % 10) | ((liczba / 10) << 4);
        }

        /// <summary>
        /// Decodes only the low byte, treating it as two digits: 0x17 becomes 17. Nibbles above 9
        /// are not rejected.
        /// </summary>
        int BCDtoInt(int BCD)
        {
            return (BCD & 0x0f) + (((BCD >> 4) & 0x0f) * 10);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no argument is given. The
        /// null check skips raising the event when there are no subscribers.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
