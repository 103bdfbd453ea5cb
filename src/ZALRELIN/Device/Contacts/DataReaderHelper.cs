using System.Data.SQLite;

namespace ZALRELIN.Common.Data
{
    /// <summary>
    /// Reads a column of the current row, giving defaultValue where the column is NULL.
    /// </summary>
    public static class DataReaderHelper
    {
        public static int GetInt32(this SQLiteDataReader reader, int i, int defaultValue)
        {
            return reader.IsDBNull(i) ? defaultValue : reader.GetInt32(i);
        }

        public static string GetString(this SQLiteDataReader reader, int i, string defaultValue)
        {
            return reader.IsDBNull(i) ? defaultValue : reader.GetString(i);
        }
    }
}
