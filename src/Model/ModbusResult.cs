using System;

namespace BrameRio.Model
{
    /// <summary>
    /// Enum z możliwymi wynikami komunikacji
    /// </summary>
    public enum ModbusResult
    {
        /// <summary>
        /// OK is the zero value, so a default ModbusResult means success.
        /// </summary>
        OK,
        BladOtwarciaPortu,//Blad otwarcia portu do komunikacji
        PortNieJestOtwarty,//Port nie jest otwarty
        TimeoutWysylania,//Timeout wysylania
        BladWysylania,//Blad wysylania
        TimeoutOdebrania,//Timeout odebrania
        BladOdbierania,//Blad odebrania
        BladSprzetowy,//Blad sprzetowy
        BladCRC,//Blad komunikacji
        BlednyAdresRejestru,// Niepoprawny adres rejestru
        BlednyAdresSterownika,//Blad adresu sterownika
        BlednaWartosc,//Niepoprawna wartosc
        BlednyKodFunkcji,//Niepoprawny kod funkcji
        /// <summary>
        /// The port is held by another application, as opposed to a failure of the bus itself.
        /// </summary>
        ZajetyMutex,//Zajety port - komunikacja inn aplikacja
        /// <summary>
        /// A catch-all for failures that none of the specific values above describe.
        /// </summary>
        Blad//Dowolny blad
    }
}
