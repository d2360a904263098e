namespace BrameRio.Helpers
{
    /// <summary>
    /// Klasa statycznych zmiennych 
    /// </summary>
    public static class Constants
    {
        public static int SK3ID { get { return 0x20; } }//unitid Modbusa na SK
        /// <summary>
        /// Both values are returned by read-only getters, so changing them here changes every
        /// caller.
        /// </summary>
        public static int WaznoscDemo { get { return 7; } }

        public static int DrugaLiczba { get { return 196; } }
    }
}
