/*
 * Adapts an alarm record to the IAlarmClock interface. Every property reads and writes a field of
 * the Record that DataItem holds, so nothing is cached and a change is visible in the record at
 * once. The value constructor fills the record that the base default constructor made. The record
 * constructor wraps an existing record instead. Assign copies values between any two IAlarmClock
 * objects field by field.
 */
using ZALRELIN.Device;
using ZALRELIN.Tasks;
using ZALRELIN.Localization;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Base Class of Alarm Clock
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseAlarmClockItem<T> : DataItem<T>, IAlarmClock where T : BaseAlarmClockRecord, new()
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public BaseAlarmClockItem()
        {
        }

        /// <summary>
        /// 参数化构造函数，创建对象
        /// </summary>
        /// <param name="label">标签</param>
        /// <param name="hour">小时</param>
        /// <param name="minutes">分钟</param>
        /// <param name="repeat">重复</param>
        /// <param name="snooze">小睡</param>
        /// <param name="vibrate">震动</param>
        public BaseAlarmClockItem(string label, int hour, int minutes, AlarmRepeats repeat, bool snooze, bool vibrate)
        {
            // Writes straight into the base-supplied Record. Fields not passed here, such as
            // ringTone, enabled, id and uid, keep whatever the new record holds.
            var r = this.Record;
            r.label = label;
            r.hour = hour;
            r.minutes = minutes;
            r.repeat = repeat;
            r.snooze = snooze;
            r.vibrate = vibrate;
        }

        /// <summary>
        /// 根据记录创建
        /// </summary>
        /// <param name="record"></param>
        public BaseAlarmClockItem(T record)
            : base(record)
        {
        }

        /// <summary>
        /// 从对象复制数据
        /// </summary>
        /// <param name="source"></param>
        public virtual void Assign(object source)
        {
            // A source that is null or does not implement IAlarmClock makes Assign do nothing, and
            // no error is raised.
            var s = source as IAlarmClock;
            if (s != null)
            {
                this.Label = s.Label;
                this.Vibrate = s.Vibrate;
                this.RingTone = s.RingTone;
                this.Repeat = s.Repeat;
                this.Hour = s.Hour;
                this.Minutes = s.Minutes;
                this.Snooze = s.Snooze;
                // Enabled and UID are copied along with the alarm settings. Id is never copied, so
                // the target keeps its own database key.
                this.Enabled = s.Enabled;
                this.UID = s.UID;
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Label
        {
            get { return this.Record.label; }
            set { this.Record.label = value; }
        }

        /// <summary>
        /// 铃声
        /// </summary>
        public string RingTone
        {
            get { return this.Record.ringTone; }
            set { this.Record.ringTone = value; }
        }

        /// <summary>
        /// 启用
        /// </summary>
        public bool Enabled
        {
            get { return this.Record.enabled; }
            set { this.Record.enabled = value; }
        }

        /// <summary>
        /// 小时
        /// </summary>
        public int Hour
        {
            get { return this.Record.hour; }
            set { this.Record.hour = value; }
        }

        /// <summary>
        /// 分钟
        /// </summary>
        public int Minutes
        {
            get { return this.Record.minutes; }
            set { this.Record.minutes = value; }
        }

        /// <summary>
        /// 重复
        /// </summary>
        public AlarmRepeats Repeat
        {
            get { return this.Record.repeat; }
            set { this.Record.repeat = value; }
        }

        /// <summary>
        /// 震动
        /// </summary>
        public bool Vibrate
        {
            get { return this.Record.vibrate; }
            set { this.Record.vibrate = value; }
        }

        /// <summary>
        /// 小睡
        /// </summary>
        public bool Snooze
        {
            get { return this.Record.snooze; }
            set { this.Record.snooze = value; }
        }

        /// <summary>
        /// 数据库ID
        /// </summary>
        public int Id
        {
            // Id is the database key and is kept apart from UID. Assign leaves Id unchanged, so
            // two items can share a UID while keeping distinct Ids.
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        /// <summary>
        /// 唯一标示符
        /// </summary>
        public string UID
        {
            get { return this.Record.uid; }
            set { this.Record.uid = value; }
        }
    }
}
