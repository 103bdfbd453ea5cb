using System;
using System.Data.SQLite;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// AB_INSERT 触发器获取的   新ID 为0 
    /// ab_update_value_from_trigger 根据传递过来的值， 进行修正。 
    /// </summary>
    [SQLiteFunction(Name = "ab_update_value_from_trigger", FuncType = FunctionType.Scalar, Arguments = 3)]
    class ab_update_value_from_trigger : SQLiteFunction
    {
        /// <summary>
        /// Returns args[1] unless it is 0, in which case it returns args[0]. The third argument is
        /// required but never read. For example, (5, 0, x) gives 5 and (5, 9, x) gives 9. Fewer
        /// than 3 arguments, or a value Convert.ToInt32 rejects, gives 1; a rejected value is also
        /// logged.
        /// </summary>
        public override object Invoke(object[] args)
        {
            int val = 1;
            try
            {
                if (args.Length < 3)
                {
                    val = 1;
                }
                else
                {
                    if (System.Convert.ToInt32(args[1]) == 0)
                    {
                        val = System.Convert.ToInt32(args[0]);
                    }
                    else
                    {
                        val = System.Convert.ToInt32(args[1]);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Loger.WriteLine("ab_update_value_from_trigger exception is: " + ex.Message, LogLevel.ERROR);
            }

            return val;
        }
    }
}
