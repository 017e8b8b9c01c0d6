/*
 * Checks the sensor's helpers: radix conversion with its sign and the radix range 2 to 36, random
 * base-36 strings, overwriting dictionary inserts, and the device id kept in local settings.
 */
using System;
using System.Collections.Generic;
using com.evralin.sensor.xbox;
using de.spring.mobile.streaming.idhelper;
using Windows.Storage;
using Xunit;

namespace StreamingSensor.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ToArbitrarySystem_WritesDigitsAndSign_RejectsRadixOutOfRange()
        {
            // 71 = 1·36 + 35, so the digits are 1 and z.
            Assert.Equal("1z", 71L.ToArbitrarySystem(36));
            Assert.Equal("-1z", (-71).ToArbitrarySystem(36));
            Assert.Throws<ArgumentException>(() => 71L.ToArbitrarySystem(1));
            Assert.Throws<ArgumentException>(() => 71L.ToArbitrarySystem(37));
        }

        [Fact]
        public void GenerateRandomBase36_HasTheGivenLength()
        {
            Assert.Matches("^[0-9a-z]{12}$", Helpers.GenerateRandomBase36(12));
        }

        [Fact]
        public void AddorInsert_OverwritesAnExistingKey()
        {
            Dictionary<string, object> values = new Dictionary<string, object> { { "dur", 0 } };
            values.AddorInsert("dur", 600);
            Assert.Equal(600, values["dur"]);
        }

        [Fact]
        public void getKID_IsSixteenHexStable_AndReplacesBlankStoredId()
        {
            // A blank stored id counts as absent. getKID makes and stores a new one, then returns
            // that same id on the next call.
            ApplicationData.Current.LocalSettings.Values["#kid"] = "";
            string kid = KIDHelper.getKID();
            Assert.Matches("^[0-9a-f]{16}$", kid);
            Assert.NotEqual("", ApplicationData.Current.LocalSettings.Values["#kid"]);
            Assert.Equal(kid, KIDHelper.getKID());
        }
    }
}
