using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The parties of a thread. InfoInit passes on the InfoInit of every number in the list.
    /// </summary>
    public class MsgNumberList : Collection<MsgNumber>, IMsgNumberList
    {
        public event MsgNumberInfoInit InfoInit;

        void OnItemInfoInit(IMsgNumber item)
        {
            // The handler is copied first, so a handler removed after the null check is still
            // called rather than failing on null.
            var handler = InfoInit;
            if (handler != null)
                handler(item);
        }

        protected override void InsertItem(int index, MsgNumber item)
        {
            // Null entries are allowed; they are stored but not subscribed.
            base.InsertItem(index, item);
            if (item != null)
                item.InfoInit += OnItemInfoInit;
        }

        protected override void SetItem(int index, MsgNumber item)
        {
            // The old entry is unsubscribed before it is replaced, so a replaced number no longer
            // raises this list's InfoInit.
            if (this[index] != null)
                this[index].InfoInit -= OnItemInfoInit;
            base.SetItem(index, item);
            if (item != null)
                item.InfoInit += OnItemInfoInit;
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] != null)
                this[index].InfoInit -= OnItemInfoInit;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Clear goes through ClearItems, not RemoveItem, so the entries must be unsubscribed
            // here. Otherwise removed numbers would still raise this list's InfoInit.
            foreach (MsgNumber item in this)
            {
                if (item != null)
                    item.InfoInit -= OnItemInfoInit;
            }
            base.ClearItems();
        }

        public MsgNumber Add(int id, string number, string name)
        {
            MsgNumber item = new MsgNumber(id, number, name);
            Add(item);
            return item;
        }

        public MsgNumber Add(string number)
        {
            // Id 0 and no name.
            return Add(0, number, null);
        }

        /// <summary>Adds each number; null adds none.</summary>
        public void Add(IEnumerable<string> numbers)
        {
            if (numbers == null)
                return;
            foreach (string number in numbers)
                Add(number);
        }

        /// <summary>Adds each number with the country at the same position, where there is one.</summary>
        public void Add(string[] numbers, string[] countries)
        {
            if (numbers == null)
                return;
            for (int i = 0; i < numbers.Length; i++)
            {
                MsgNumber item = Add(numbers[i]);
                // With three numbers and one country, only the first number gets a country.
                // Countries past the last number are ignored.
                if (countries != null && i < countries.Length)
                    item.Country = countries[i];
            }
        }

        /// <summary>Replaces the entries with copies of the source's; this list and its InfoInit stay.</summary>
        public void Assign(IMsgNumberList source)
        {
            Clear();
            if (source == null)
                return;
            foreach (IMsgNumber number in source)
            {
                MsgNumber item = number as MsgNumber;
                if (item != null)
                {
                    // MsgNumber entries are copied whole. Other IMsgNumber types keep only Id,
                    // Number, Name and HeadImage.
                    Add(new MsgNumber(item));
                }
                else
                {
                    item = new MsgNumber(number.Id, number.Number, number.Name);
                    item.HeadImage = number.HeadImage;
                    Add(item);
                }
            }
        }

        IMsgNumber IMsgNumberList.this[int index]
        {
            get { return this[index]; }
        }

        IEnumerator<IMsgNumber> IEnumerable<IMsgNumber>.GetEnumerator()
        {
            // Null entries are yielded as they are.
            foreach (MsgNumber item in this)
                yield return item;
        }
    }
}
