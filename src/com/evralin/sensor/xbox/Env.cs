/*
 * Static values shared across the sensor code, read by other classes, for example UNIT_TEST_MODE
 * in UserAgentHelper.
 */
using System.Collections.Generic;

namespace com.evralin.sensor.xbox
{
    class Env
    {
        public static readonly string BUILT_FOR = "NORTHWIND";
        public static readonly string DOMAIN = "counter.example";
        public static readonly string BUILT_SR = "NORTHWIND";
        /// <summary>
        /// The field is readonly, but that only fixes the reference: the eight list entries can
        /// still be changed at runtime.
        /// </summary>
        public static readonly List<int> SYNC_RATES = new List<int> { 3, 7, 10, 10, 10, 10, 10, 60 };
        public static readonly string VERSION = "xbox 1.2.0";
        public static readonly string PROTOCOL = "https://";
        public static readonly string DEFAULT_UWP = "Generic UWP";
        public static readonly int REQUEST_TIMEOUT = 30;
        public static readonly bool UNIT_TEST_MODE = false;

        /// <summary>
        /// Unlike its neighbours this flag is not readonly, so code can switch it at runtime.
        /// </summary>
        public static bool DEBUG_MODE = true;
        public static readonly string DEBUG_PREF = "[Streaming Sensor] ";

    }
}
