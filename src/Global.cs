namespace EVVELIA
{
    /// <summary>
    /// The program's shared state: its one CPU_XTU and its features.
    /// </summary>
    public static class Global
    {
        public static Features features = new Features();
        public static CPU_XTU XTUInfo = new CPU_XTU();
    }
}
