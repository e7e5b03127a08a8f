/*
 * Non-generic base of value formatters, naming the type each one handles.
 */
using System;

namespace GalsaNia.Core.Util
{
    public interface IBinarySerializerValueFormatter
    {
        Type FormattedType { get; }
    }
}
