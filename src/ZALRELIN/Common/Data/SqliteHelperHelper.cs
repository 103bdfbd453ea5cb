using System;
using System.Data;
using ZALRELIN.Serialization;
using ZALRELIN.Device;

namespace ZALRELIN.Common.Data
{
    public static class SqliteHelperHelper
    {
        public static int UpdateTableByDataItem(this SqliteHelper This, string tableName, DataItemState itemState, object currentData)
        {
            return UpdateTableByDataItem(This, tableName, itemState, null, currentData);
        }

        public static int UpdateTableByDataItem(this SqliteHelper This, string tableName, DataItemState itemState, object originalData, object currentData)
        {
            Type objType = null;
            if (originalData != null)
                objType = originalData.GetType();
            else if (currentData != null)
                objType = currentData.GetType();
            // The serializer is chosen by the original object's type when there is one, otherwise
            // by the current one. If both are null, objType is passed as null.
            SqliteHelper.DataTableSerializer ts = This.GetSerializer(tableName, objType);
            Serialize(ts.Serializer, originalData, currentData, itemState);
            // The adapter needs an open connection. This opens it if needed and never closes it
            // here.
            if (This.Connection.State != ConnectionState.Open) This.Connection.Open();
            try
            {
                return ts.DataAdapter.Update(ts.Table);
            }
            catch (Exception e)
            {
                // Update failures are logged and reported as 0 rows affected rather than thrown.
                Loger.Write("UpdateTableByDataItem error:", e);
                return 0;
            }
        }

        /// <summary>
        /// Adds one row that carries the requested change state, so that DataAdapter.Update issues
        /// the matching INSERT, DELETE or UPDATE. Any other state leaves an empty Added row in the
        /// table.
        /// </summary>
        public static DataTable Serialize(this DataSerializer This, object originalData, object currentData, DataItemState itemState)
        {
            DataRow row = This.Table.NewRow();
            This.Table.Rows.Add(row);
            switch (itemState)
            {
                case DataItemState.Inserted:
                    This.Serialize(This.ObjType, currentData, row);
                    break;
                case DataItemState.Deleted:
                    // The row is filled and accepted first, then deleted, so its original values can
                    // supply the key for the DELETE.
                    This.Serialize(This.ObjType, currentData, row);
                    row.AcceptChanges();
                    row.Delete();
                    break;
                case DataItemState.Modified:
                    // The original values are accepted as the baseline before the edit. This makes
                    // the row Modified, with originalData as the WHERE values and currentData as
                    // the new values. Without AcceptChanges the row would stay Added.
                    This.Serialize(This.ObjType, originalData, row);
                    row.AcceptChanges();
                    row.BeginEdit();
                    This.Serialize(This.ObjType, currentData, row);
                    row.EndEdit();
                    break;
            }
            return This.Table;
        }
    }
}
