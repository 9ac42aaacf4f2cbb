namespace GDTParser.V21.Enums
{
    /// <summary>
    /// The character set of a GDT record (field 9206).
    /// </summary>
    public enum SetType
    {
        Bit7 = 1,
        Ibm437 = 2,
        /// <summary>
        /// ISO 8859-1, which the program writes (as Windows-1252).
        /// </summary>
        Sex0103 = 3
    }
}
