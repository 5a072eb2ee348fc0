/*
 * Four attributes, each holding one string set through its constructor. UpdateQuery reads them by
 * reflection from the fields of its StdQueries enum to fill a query's display name, extraction
 * pattern and text and tooltip formats. A missing attribute yields null there.
 */
using System;

namespace Priletra.update.data.Attributes 
{
    public class StdQueryNameAttribute : Attribute
    {
        public string Name { get; set; }

        public StdQueryNameAttribute(string Name)
        {
            this.Name = Name;
        }
    }

    public class StdQueryFilterAttribute : Attribute
    {
        public string Filter { get; set; }

        public StdQueryFilterAttribute(string Filter)
        {
            this.Filter = Filter;
        }
    }

    public class StdQueryTextFormatAttribute : Attribute
    {
        public string Format { get; set; }

        public StdQueryTextFormatAttribute(string Format)
        {
            this.Format = Format;
        }
    }

    public class StdQueryToolTipFormatAttribute : Attribute
    {
        public string Format { get; set; }

        public StdQueryToolTipFormatAttribute(string Format)
        {
            this.Format = Format;
        }
    }
}
