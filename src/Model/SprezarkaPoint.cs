using System;

namespace BrameRio.Model
{
    /// <summary>
    /// Model punktu wykresu dla pracy sprezarki
    /// </summary>
    public class SprezarkaPoint
    {
        public DateTime Datetime { get; set; }//Data i czas punktu
        /// <summary>
        /// Stored as an int rather than a bool so the chart can plot the run state directly as a Y
        /// value.
        /// </summary>
        public int Praca { get; set; }//Stan czy sprezarka miala wtedy pracowac

        public SprezarkaPoint(DateTime datetime, int praca)
        {
            Datetime = datetime;
            Praca = praca;
        }
    }
}
