using System;

namespace BrameRio.Model
{
    /// <summary>
    /// Enum dla możliwych stanów pracy sprezarki
    /// </summary>
    public enum StatusSprezarki
    {
        /// <summary>
        /// The default value is Postoj, so an uninitialised status reads as stopped.
        /// </summary>
        Postoj, Alarm, BrakPotwierdzenia,Praca
    }
}
