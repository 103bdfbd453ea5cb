namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The members take values 0 through 14 in declaration order, and LAST marks the end.
    /// </summary>
    public enum NSValueType
    {
        NONE,
        ID,
        CLASS,
        SEL,
        STRING,
        CHAR,
        SHORT,
        INT,
        LONG,
        FLOAT,
        DOUBLE,
        ARRAY,
        STRUCT,
        PTR,
        LAST,
    }

}
