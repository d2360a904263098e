using System;

namespace BrameRio.Model
{
    /// <summary>
    /// Model punktu wykresu dla ciecnienia zasobnikow
    /// </summary>
    public class PressurePoint
    {
        /// <summary>
        /// One sample of tank pressure for the chart; the date is the X value and the pressure the
        /// Y value.
        /// </summary>
        public DateTime Date { get; set; }
        public double Pressure { get; set; }

        public PressurePoint(DateTime date, double pressure)
        {
            Date = date;
            Pressure = pressure;
        }
    }
}
