using System;
using ZALRELIN.Common;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Backup
{
    /// <summary>
    /// Holds per-category item counts for one device. Reset bumps SyncVersion so holders of the old
    /// counts can see that the counts were replaced.
    /// </summary>
    class Statistics : IDataStatistics
    {
        private IMobileDevice device;
        private SyncState syncState = SyncState.None;
        private Int32 syncVersion = 0;
        
        private Base.StatItem contacts;
        private Base.StatItem sms;
        private Base.StatItem mms;
        private Base.StatItem photos;
        private Base.StatItem musics;
        private Base.StatItem movies;
        private Base.StatItem apps;
        private Base.StatItem calllog;
        private Base.StatItem events;
        private Base.StatItem medias;
        private Base.StatItem playlists;
        private Base.StatItem books;
        private Base.StatItem msg;
        private Base.StatItem cameras;
        private Base.StatItem reminders;
        private Base.StatItem notes;
        private Base.StatItem bookmarks;
        private Base.StatItem recordings;
        private Base.StatItem ringtones;
        private Base.StatItem voicemails;
        private Base.StatItem appVideos;
        private Base.StatItem appPhotos;
        private Base.StatItem appDocuments;
        private Base.StatItem appdatas;
        private Base.StatItem userData;
        private Base.StatItem picture;

        internal Statistics(IMobileDevice device)
        {
            this.device = device;
            this.contacts = new Base.StatItem();
            this.sms = new Base.StatItem();
            this.mms = new Base.StatItem();
            this.msg = new Base.StatItem();
            this.photos = new Base.StatItem();
            this.movies = new Base.StatItem();
            this.musics = new Base.StatItem();
            this.apps = new Base.StatItem();
            this.events = new Base.StatItem();
            this.calllog = new Base.StatItem();
            this.medias = new Base.StatItem();
            this.playlists = new Base.StatItem();
            this.books = new Base.StatItem();
            this.cameras = new Base.StatItem();
            this.reminders = new Base.StatItem();
            this.notes = new Base.StatItem();
            this.bookmarks = new Base.StatItem();
            this.recordings = new Base.StatItem();
            this.ringtones = new Base.StatItem();
            this.voicemails = new Base.StatItem();
            this.appVideos = new Base.StatItem();
            this.appPhotos = new Base.StatItem();
            this.appDocuments = new Base.StatItem();
            this.appdatas = new Base.StatItem();
            this.userData = new Base.StatItem();
            this.picture = new Base.StatItem();
        }

        internal void Reset()
        {
            // The version is incremented before the counters are cleared, so a version change
            // marks every reset, even of already empty counts.
            syncVersion++;
            syncState = SyncState.None;
            contacts.Reset();
            sms.Reset();
            mms.Reset();
            msg.Reset();
            photos.Reset();
            movies.Reset();
            musics.Reset();
            apps.Reset();
            events.Reset();
            calllog.Reset();
            medias.Reset();
            playlists.Reset();
            cameras.Reset();
            reminders.Reset();
            notes.Reset();
            bookmarks.Reset();
            recordings.Reset();
            ringtones.Reset();
            voicemails.Reset();
            appVideos.Reset();
            appPhotos.Reset();
            appDocuments.Reset();
            appdatas.Reset();
            userData.Reset();
            // books is reset here too, so its count does not survive a Reset.
            books.Reset();
            picture.Reset();
        }

        #region IMobileReadSync Members

        public IAsyncTask Load(SyncCompletedHandler callback, Object userState)
        {
            // Nothing is loaded here; the returned task is already complete, and the counts come
            // from elsewhere.
            return new DummyAsyncTask(false, callback, userState);
        }

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        public Int32 SyncVersion
        {
            get { return this.syncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public IStatItem Contacts
        {
            get { return contacts; }
        }

        public IStatItem Sms
        {
            get { return sms; }
        }

        public IStatItem MMS
        {
            get { return mms; }
        }

        public IStatItem Msg
        {
            get { return msg; }
        }

        public IStatItem AppInfo
        {
            get { return apps; }
        }

        public IStatItem Photos
        {
            get { return photos; }
        }

        public IStatItem Musics
        {
            get { return musics; }
        }

        public IStatItem Movies
        {
            get { return movies; }
        }

        public IStatItem Calllog
        {
            get { return calllog; }
        }

        public IStatItem Events
        {
            get { return events; }
        }

        public IStatItem Playlists
        {
            get { return playlists; }
        }

        public IStatItem Medias
        {
            get { return medias; }
        }

        public IStatItem Books
        {
            get { return books; }
        }

        public IStatItem Cameras
        {
            get { return cameras; }
        }

        public IStatItem Reminders
        {
            get { return reminders; }
        }

        public IStatItem Notes
        {
            get { return notes; }
        }

        public IStatItem Bookmarks
        {
            get { return bookmarks; }
        }

        public IStatItem Recordings
        {
            get { return recordings; }
        }

        public IStatItem Ringtones
        {
            get { return ringtones; }
        }

        public IStatItem Voicemails
        {
            get { return voicemails; }
        }

        public IStatItem UserData
        {
            get { return userData; }
        }

        public IStatItem Pictures
        {
            get { return picture; }
        }
        #endregion
    }
}
