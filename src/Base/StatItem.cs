using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Count and size statistics for one kind of data. -1 in either field means not yet known.
	/// </summary>
	internal class StatItem : IStatItem, IStatItem2
	{
		private string name;

		private MobileDataType dataType;

		internal SyncState statState;

		private bool isDirtied;

		/// <summary>
		/// -1 means unknown; Reset puts this value back.
		/// </summary>
		private long size = -1L;

		private int count = -1;

		/// <summary>统计数据项名称。</summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>统计数据项的数据类型。</summary>
		public MobileDataType Type
		{
			get
			{
				return dataType;
			}
			set
			{
				dataType = value;
			}
		}

		/// <summary>存储空间大小。</summary>
		public long Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		/// <summary>数据项大小。</summary>
		public int Count
		{
			get
			{
				return count;
			}
			set
			{
				count = value;
			}
		}

		/// <summary>数据是否发生了变化。</summary>
		public bool IsDirtied
		{
			get
			{
				return isDirtied;
			}
			set
			{
				isDirtied = value;
			}
		}

		public StatItem()
		{
			isDirtied = true;
		}

		public StatItem(string name, MobileDataType dataType, int count, long size)
		{
			this.name = name;
			this.dataType = dataType;
			this.count = count;
			this.size = size;
			// Built from known values, so it is marked Completed; isDirtied keeps its default of
			// false.
			statState = SyncState.Completed;
		}

		public StatItem(int count, long size)
		{
			this.count = count;
			this.size = size;
			isDirtied = false;
		}

		/// <summary>重设统计项的数据。</summary>
		public void Reset()
		{
			count = -1;
			size = -1L;
			isDirtied = true;
		}

		/// <summary>从另一个对象复制数据。</summary>
		/// <param name="source">要复制的数据来源对象。</param>
		public void Assign(object source)
		{
			if (source is IStatItem statItem)
			{
				count = statItem.Count;
				size = statItem.Size;
			}
		}
	}
}
