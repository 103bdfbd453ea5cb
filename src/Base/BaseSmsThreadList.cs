namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Thread list with lookup by thread id; the first match wins and null means none found.
	/// </summary>
	abstract class BaseSmsThreadList<T, TI>: BaseMsgThreadList<T, TI> where T:IDataItem, TI where TI:ISmsThread
	{
	
		public ISmsThread Find(int id)
		{
			foreach(var item in this)
			{
				if(item.Id == id)
					return item;
			}
			return null;
		}
		
		/// <summary>
		/// Hides the base Find so the result is typed as ISmsThread.
		/// </summary>
		public new ISmsThread Find(string[] numbers)
		{
			return (ISmsThread)base.Find(numbers);
		}
	}
}
