/*
 * Names six value kinds, numbered by default from zero (Uri) to five (Boolean).
 */
using System;

namespace SerialTepl.Http.Uri
{
    public enum UriType
    {
        Uri,
        Integer,
        Guid,
        DateTime,
        String,
        Boolean
    }
}
