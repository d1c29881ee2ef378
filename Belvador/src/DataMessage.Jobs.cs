using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Belvador
{
    public partial class DataMessage
    {
        /// <summary>
        /// The reading as shown to users: its values (Data, joined by '|') separated by ", ".
        /// </summary>
        public string DisplayData
        {
            get { return Data.Replace("|", ", "); }
        }

        /// <summary>
        /// The first value of the reading as a number; double.MinValue when it is not one.
        /// </summary>
        public double FirstValue
        {
            get
            {
                double value;
                return double.TryParse(Data.Split('|')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : double.MinValue;
            }
        }
    }
}
