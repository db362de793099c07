namespace Evrilix
{
    /// <summary>
    /// Reads and writes the user settings of Properties.Settings by name. An unknown name throws.
    /// </summary>
    public static class Settings
    {
        public static string Get(string Name)
        {
            return (string) Properties.Settings.Default[Name];
        }

        public static void Set(string Name, string Value)
        {
            Properties.Settings.Default[Name] = Value;
            Properties.Settings.Default.Save();
        }
    }
}
