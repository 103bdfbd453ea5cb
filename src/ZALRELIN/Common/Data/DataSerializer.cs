using System;
using System.Data;
using System.Reflection;
using ZALRELIN.Common.Data;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// Writes a record's public fields into the row of a table whose columns have the same names
    /// (SqliteHelper.GetSerializer builds the table from the database's schema).
    /// </summary>
    public class DataSerializer
    {
        public DataSerializer(DataTable table, Type objType)
        {
            this.Table = table;
            this.ObjType = objType;
        }

        public DataTable Table { get; private set; }

        public Type ObjType { get; private set; }

        /// <summary>
        /// Sets each column that a public field of objType names to that field's value in obj
        /// (null as DBNull). Fields without a column and columns without a field are left alone.
        /// </summary>
        public void Serialize(Type objType, object obj, DataRow row)
        {
            if (obj == null)
                return;
            if (objType == null)
                objType = obj.GetType();
            foreach (FieldInfo field in objType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                DataColumn column = this.Table.Columns[field.Name];
                if (column == null)
                    continue;
                object value = SqliteHelper.ConvertValue(field.GetValue(obj), column.DataType);
                row[column] = value ?? DBNull.Value;
            }
        }
    }
}
