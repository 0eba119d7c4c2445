/*
 * Checks which driver ChooseDriver picks for the X100 on a Windows 10 machine: the V4 PCL6 driver
 * normally, the V3 PCL6 driver when the machine requires V3.
 */
using System;
using Xunit;

namespace MeldeBex.Tests
{
    public class ModelDriverSelectionTests
    {
        [Theory]
        [InlineData(false, "Obrefen X100 V4 PCL6", "v4/X100_V4_PCL6_")]
        [InlineData(true, "Obrefen X100 PCL6", "v3/X100_V3_PCL6_")]
        public void RecommendedDriverUnlessTheMachineNeedsV3(bool requiresV3, string driver, string source)
        {
            var s = ModelServices.Create(ModelServices.Windows10(requiresV3));
            var printer = s.X100();

            var chosen = s.Svc.DriverSelection.ChooseDriver(printer);

            Assert.Equal(driver, chosen.Name);
            Assert.Equal(PDL.PCL6, chosen.DriverPdl);
            // For example, with requiresV3 true on a 64-bit system, DriverSource must contain
            // v3/X100_V3_PCL6_x64.
            Assert.Contains(source + (Environment.Is64BitOperatingSystem ? "x64" : "x86"), chosen.DriverSource);
            Assert.True(printer.RecommendedDriverFound);
        }
    }
}
