namespace SeldaVik.Core.Collections
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A StructList of items with one settings object beside each. Like StructList, Clear only
    /// resets the count, so entries past it can still be read while the list is refilled.
    /// </summary>
    [ComVisible(false)]
    public sealed class StructSettingsList<TItem, TSettings>
        where TItem : struct
    {
        private readonly StructList<TItem> items = new StructList<TItem>();
        private readonly List<TSettings> settings = new List<TSettings>();

        public StructList<TItem> Items
        {
            get { return this.items; }
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public TItem ItemAt(int index)
        {
            return this.items.InternalArray[index];
        }

        public TSettings SettingsAt(int index)
        {
            return this.settings[index];
        }

        public void Add(TItem item, TSettings itemSettings)
        {
            this.Add(ref item, itemSettings);
        }

        public void Add(ref TItem item, TSettings itemSettings)
        {
            int index = this.items.Count;
            this.items.AddRef(ref item);
            if (index < this.settings.Count)
            {
                this.settings[index] = itemSettings;
            }
            else
            {
                this.settings.Add(itemSettings);
            }
        }

        public void Clear()
        {
            this.items.Clear();
        }
    }
}
