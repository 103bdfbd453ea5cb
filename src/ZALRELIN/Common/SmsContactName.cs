namespace ZALRELIN.Device
{
    /// <summary>A thread party's id, number and name, as a thread lists them.</summary>
    public struct SmsContactName
    {
        public readonly int Id;
        public readonly string Number;
        public readonly string Name;

        public SmsContactName(int id, string number, string name)
        {
            this.Id = id;
            this.Number = number;
            this.Name = name;
        }

        public SmsContactName(IMsgNumber number)
            : this(number.Id, number.Number, number.Name)
        {
        }
    }
}
