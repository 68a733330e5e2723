/*
 * Pairs a display caption with an optional integer and an arbitrary object, so a list can show
 * text while keeping values behind each entry.
 */
using System;

namespace Brilara.DiskProfiler
{
    public class CobListItem
    {
        public string? Caption
        {
            get;
            set;
        }

        public int? Value
        {
            get;
            set;
        }

        public Object? GenericValue
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Caption ?? string.Empty;
        }
    }
}
