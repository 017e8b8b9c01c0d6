/*
 * Holds a settable list of integer sync rates.
 */
using System.Collections.Generic;

namespace com.evralin.sensor.xbox
{
    public class Configuration
    {
        public List<int> SyncRates { get; set; }
    }
}
