using System;

namespace ZALRELIN.Device
{
	/// <summary>
	/// One Safari history entry (see Base.BaseBrowserHistory&lt;T&gt;).
	/// </summary>
	public interface IBrowserHistory : IRWIntIdKeyDataItem, ITitledObject
	{
		string Url { get; }
		DateTime VisitTime { get; }
		int VisitCount { get; }
	}
}

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Plain field storage behind BaseBrowserHistory.
	/// </summary>
	public class BaseBrowserHistoryRecord : DataRecord
	{
		public int id;
		public string title;
		public string url;
		public DateTime visittime;
		public int visitcount;
		public bool loadsuccessful;
	}

	/// <summary>
	/// History entry whose properties read and write fields of its backing record directly.
	/// </summary>
	public class BaseBrowserHistory<T> : DataItem<T>, IBrowserHistory where T : BaseBrowserHistoryRecord, new()
	{
		public BaseBrowserHistory()
		{
		}

		public BaseBrowserHistory(T record)
			: base(record)
		{
		}

		public int Id
		{
			get { return this.Record.id; }
			set { this.Record.id = value; }
		}

		public string Title
		{
			get { return this.Record.title; }
			set { this.Record.title = value; }
		}

		public string Url
		{
			get { return this.Record.url; }
			set { this.Record.url = value; }
		}

		public DateTime VisitTime
		{
			get { return this.Record.visittime; }
			set { this.Record.visittime = value; }
		}

		public int VisitCount
		{
			get { return this.Record.visitcount; }
			set { this.Record.visitcount = value; }
		}
	}
}
