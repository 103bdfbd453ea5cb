using System;
using System.Collections.Generic;
using Xunit;
using ZALRELIN.Device;

namespace ZALRELIN.Tests
{
	public class ItemsTests
	{
		class Rec : DataRecord
		{
			public string Name;
		}

		class Item : DataItem<Rec>
		{
			public Item(string name) : base(new Rec { Name = name }) { }
		}

		// Items loaded into a list and accepted, as a reader does.
		static DataItemList<Item, IDataItem> Loaded(params Item[] items)
		{
			var list = new DataItemList<Item, IDataItem>();
			foreach (var item in items)
				list.ListAdd(item);
			list.AcceptChanges();
			return list;
		}

		// Editing an accepted item: the list reports the change, commit reports the state before
		// the commit, and the version counts the commit.
		[Fact]
		public void EditOfAcceptedItemIsTrackedAndCommitted()
		{
			var a = new Item("a");
			var list = Loaded(a);
			int version = list.SyncVersion;
			var changes = new List<Tuple<bool, DataItemAction, DataItemState>>();
			var commits = new List<DataItemState>();
			list.ItemChanging += (s, e) => changes.Add(Tuple.Create(false, e.Action, e.Item.ItemState));
			list.ItemChanged += (s, e) => changes.Add(Tuple.Create(true, e.Action, e.Item.ItemState));
			list.ItemCommited += (s, e) => commits.Add(e.State);

			a.BeginEdit();
			a.Record.Name = "b";
			Assert.Equal("a", a.OriginalRecord.Name);
			a.EndEdit();
			Assert.Equal(DataItemState.Modified, a.ItemState);
			Assert.Equal(new[] { Tuple.Create(false, DataItemAction.Change, DataItemState.Unchanged), Tuple.Create(true, DataItemAction.Change, DataItemState.Modified) }, changes);
			Assert.True(list.Modified);
			Assert.Same(a, Assert.Single(list.GetChanges()));

			list.AcceptChanges();
			Assert.Equal(DataItemState.Unchanged, a.ItemState);
			Assert.Equal("b", a.OriginalRecord.Name);
			Assert.Equal(DataItemState.Updated, Assert.Single(commits));
			Assert.Equal(version + 1, list.SyncVersion);
			Assert.False(list.Modified);
		}

		// A cancelled edit of an accepted item restores its data; an added item is edited in
		// place, so cancel keeps the change.
		[Fact]
		public void CancelRestoresOnlyAcceptedItems()
		{
			var a = new Item("a");
			var list = Loaded(a);
			a.BeginEdit();
			a.Record.Name = "x";
			a.CancelEdit();
			Assert.Equal("a", a.Record.Name);
			Assert.Equal(DataItemState.Exists, a.ItemState);

			var n = new Item("n");
			list.Add(n);
			Assert.Equal(DataItemState.New, n.ItemState);
			n.BeginEdit();
			n.Record.Name = "y";
			n.CancelEdit();
			Assert.Equal("y", n.Record.Name);
			Assert.Equal(DataItemState.Inserted, n.ItemState);
			Assert.Equal(1, list.ExitsCount);
			Assert.Equal(new[] { n }, list.GetSubChanges(DataItemState.Modified));
		}

		// Deleting an added item drops it at once; deleting an accepted item keeps it as Deleted
		// until the commit removes it, and reject brings it back with its accepted data, even
		// after an edit.
		[Fact]
		public void DeleteDependsOnWhetherTheItemWasAccepted()
		{
			var a = new Item("a");
			var b = new Item("b");
			var list = Loaded(a, b);
			var n = new Item("n");
			list.Add(n);
			list.Remove(n);
			Assert.Equal(DataItemState.Detached, n.ItemState);
			Assert.Equal("n", n.Record.Name);
			Assert.Equal(2, list.Count);

			var commits = new List<DataItemState>();
			list.ItemCommiting += (s, e) => commits.Add(e.State);
			b.BeginEdit();
			b.Record.Name = "edited";
			b.EndEdit();
			list.Remove(a);
			list.Remove(b);
			Assert.Equal(DataItemState.Deleted, a.ItemState);
			Assert.Equal(2, list.Count);
			Assert.Equal(2, list.GetChanges(DataItemState.Removed).Length);

			b.RejectChanges();
			Assert.Equal(DataItemState.Unchanged, b.ItemState);
			Assert.Equal("b", b.Record.Name);
			list.AcceptChanges();
			Assert.Equal(DataItemState.Deleted, Assert.Single(commits));
			Assert.Equal(new IDataItem[] { b }, list.ToArray());
			Assert.Equal("a", a.Record.Name);
		}

		// Reject discards an added item and returns a modified one to its accepted data.
		[Fact]
		public void RejectDiscardsAddedAndRestoresModified()
		{
			var a = new Item("a");
			var list = Loaded(a);
			var n = new Item("n");
			list.Add(n);
			a.SetModified();
			a.Record.Name = "x";
			Assert.Equal(DataItemState.Modified, a.ItemState);

			list.RejectChanges();
			Assert.Equal(new IDataItem[] { a }, list.ToArray());
			Assert.Equal(DataItemState.Detached, n.ItemState);
			Assert.Equal(DataItemState.Unchanged, a.ItemState);
			Assert.Equal("a", a.Record.Name);
		}

		// The recovered flag set on a record reads back through the record and the item, and only
		// an item that is not marked as existing can be recovered, which makes it Added.
		[Fact]
		public void RecoveredFlagAndRecover()
		{
			var a = new Item("a");
			var list = Loaded(a);
			Assert.Throws<InvalidOperationException>(() => a.Recover());

			a.Record.IsRecovered = true;
			Assert.True(a.Record.IsRecovered);
			Assert.True(a.IsRecovered());
			a.Recover();
			Assert.Equal(DataItemState.Added, a.ItemState);

			a.Record.IsRecovered = false;
			Assert.False(a.Record.IsRecovered);
			Assert.False(a.IsRecovered());
		}
	}
}
