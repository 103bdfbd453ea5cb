/*
 * Adds a media category, stored in the record, to the file-media base. Category has no setter
 * here, so it changes only through Assign from another IMedia or when a subclass writes the
 * record.
 */
namespace ZALRELIN.Device.Base
{
    /*
     * 对应表 Device.Media
     */
    public abstract class BaseMedia<T> : BaseFileMedia<T>
        where T : BaseMediaRecord, new()
    {
        public BaseMedia()
            : base()
        {
        }
        public BaseMedia(T record)
            : base(record)
        {
        }
        public BaseMedia(string fullName)
            : base(fullName)
        {
        }

        public override void Assign(object source)
        {
            base.Assign(source);

            IMedia item = source as IMedia;
            if (item != null)
            {
                Record.Category = item.Category;
            }
        }

        public MediaCategoryType Category
        {
            get { return Record.Category; }
        }
    }
}
