/*
 * Declares the public option enums that steer JSON serialization and reading: type names,
 * reference preservation, reference loops, missing members, default and null values, object
 * creation, constructors, member selection, formatting and date handling. It also declares a
 * line-position interface and the internal reader and container kinds. The enums marked Flags
 * combine by bitwise OR, so a setting can hold more than one case at once.
 */
using System;

namespace Newtonsoft.Json
{
    [Flags]
    public enum TypeNameHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        /// <summary>
        /// All equals Objects | Arrays (1 | 2 = 3), while Auto takes its own bit (4), so a flag
        /// test for Objects also matches All.
        /// </summary>
        All = 3,
        Auto = 4
    }

    [Flags]
    public enum PreserveReferencesHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        /// <summary>
        /// All equals Objects | Arrays (1 | 2 = 3), so a value of All passes a flag test for either
        /// member.
        /// </summary>
        All = 3
    }

    public enum ReferenceLoopHandling
    {
        Error = 0,
        Ignore = 1,
        Serialize = 2
    }

    public enum MissingMemberHandling
    {
        Ignore = 0,
        Error = 1
    }

    [Flags]
    public enum DefaultValueHandling
    {
        Include = 0,
        Ignore = 1,
        Populate = 2,
        /// <summary>
        /// IgnoreAndPopulate is Ignore | Populate (1 | 2 = 3), so a flag test for either Ignore or
        /// Populate matches it.
        /// </summary>
        IgnoreAndPopulate = Ignore | Populate
    }

    public enum ObjectCreationHandling
    {
        Auto = 0,
        Reuse = 1,
        Replace = 2
    }

    public enum NullValueHandling
    {
        Include = 0,
        Ignore = 1
    }

    public enum ConstructorHandling
    {
        Default = 0,
        AllowNonPublicDefaultConstructor = 1
    }

    public enum MemberSerialization
    {
        OptOut = 0,
        OptIn = 1,
        Fields = 2
    }
}
namespace Newtonsoft.Json
{
    public enum Formatting
    {
        None = 0,
        Indented = 1
    }

    /// <summary>
    /// Internal list of typed read requests; Read is zero, so a default value means a plain untyped
    /// read.
    /// </summary>
    internal enum ReadType
    {
        Read = 0,
        ReadAsInt32 = 1,
        ReadAsBytes = 2,
        ReadAsString = 3,
        ReadAsDecimal = 4,
        ReadAsDateTime = 5,
        ReadAsDateTimeOffset = 6
    }

    public enum DateFormatHandling
    {
        IsoDateFormat = 0,
        MicrosoftDateFormat = 1
    }

    public enum DateTimeZoneHandling
    {
        Local = 0,
        Utc = 1,
        Unspecified = 2,
        RoundtripKind = 3
    }

    public enum DateParseHandling
    {
        None = 0,
        DateTime = 1,
        DateTimeOffset = 2
    }
}

namespace Newtonsoft.Json
{
    public interface IJsonLineInfo
    {
        /// <summary>
        /// LineNumber and LinePosition only carry meaning when HasLineInfo returns true.
        /// </summary>
        bool HasLineInfo();
        int LineNumber { get; }
        int LinePosition { get; }
    }

    /// <summary>
    /// Internal kinds of open JSON container; None is zero, so a default value means no container
    /// is open.
    /// </summary>
    internal enum JsonContainerType
    {
        None = 0,
        Object = 1,
        Array = 2,
        Constructor = 3
    }
}
