/*
 * Adds playback details (id, duration, artist, album, genre, year) to device media, stored in a
 * BasePlayableMediaRecord subtype, and exposes a long Id for keyed data access.
 */
namespace ZALRELIN.Device.Base
{
    public abstract class BasePlayableMedia<T> : BaseMedia<T>, IRWLongIdKeyDataItem
        where T : BasePlayableMediaRecord, new()
    {
        public BasePlayableMedia()
            : base()
        {
        }
        public BasePlayableMedia(T record)
            : base(record)
        {
        }
        public BasePlayableMedia(string fullName, MediaCategoryType category)
            : base(fullName)
        {
            // Runs after base(fullName) has filled the record from the path, so the category is
            // set last.
            Record.Category = category;
        }

        /// <summary>
        /// The base calls copy file metadata and category first, and this override then adds the
        /// playback fields from an IPlayableMedia. Id is not copied, so the target keeps its own
        /// key.
        /// </summary>
        public override void Assign(object source)
        {
            base.Assign(source);

            IPlayableMedia item = source as IPlayableMedia;
            if (item != null)
            {
                Record.Duration = item.Duration;
                Record.Artist = item.Artist;
                Record.Album = item.Album;
                Record.Genre = item.Genre;
                Record.Year = item.Year;
            }
        }

        public long Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public double Duration
        {
            get { return Record.Duration; }
            set { Record.Duration = value; }
        }

        public string Artist
        {
            get { return Record.Artist; }
            set { Record.Artist = value; }
        }

        public string Album
        {
            get { return Record.Album; }
            set { Record.Album = value; }
        }

        public string Genre
        {
            get { return Record.Genre; }
            set { Record.Genre = value; }
        }

        public int Year
        {
            get { return Record.Year; }
            set { Record.Year = value; }
        }
    }
}
