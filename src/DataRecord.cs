using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The base class for records kept in DataItem. Clone is shallow, so any reference-type fields
    /// are shared between the copies.
    /// </summary>
    public class DataRecord : ICloneable
    {
        /// <summary>
        /// The recovery mark belongs to the record's runtime state and is excluded from
        /// serialization.
        /// </summary>
        [NonSerialized]
        public RecoveryDataItemState RecoveryState;

        public DataRecord()
        {
        }

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        public bool IsRecovered
        {
            // Reads as true when Recovered, which the setter sets, or any of the three specific
            // recovered flags is set.
            get { return (this.RecoveryState & (RecoveryDataItemState.Recovered | RecoveryDataItemState.RecoveredDisconnect | RecoveryDataItemState.RecoveredEmpty | RecoveryDataItemState.RecoveredNew)) != 0; }
            set
            {
                if (value)
                {
                    this.RecoveryState |= RecoveryDataItemState.Recovered;
                }
                else
                {
                    // Clearing sets the state back to Exist and drops every recovered flag, not
                    // only Recovered.
                    this.RecoveryState = RecoveryDataItemState.Exist;
                }
            }
        }
    }
}
