/*
 * Checks the CLR wrappers of the device and discovery-model types. Setters must read back through
 * their getters, and unset strings read as empty. op_Equality, op_LessThan and AddModelIfUniqueClr
 * compare models field by field.
 */
using CommInterop;
using Xunit;

namespace MeldeBex.Tests
{
    public class CommInteropTests
    {
        [Fact]
        public void DeviceFieldsReadBackAndEqualityLeavesTheRightHandSideAlive()
        {
            using (var device = new PrintingDeviceClr())
            {
                device.SetPhaserDrive(true);
                device.SetMethodOfDiscovery(PrintingDeviceClr.DiscoveryTypesClr.DT_SNMPSweep);
                device.SetColorSupport(PrintingDeviceClr.ColorSupportClr.MONO_PRINTER);
                Assert.True(device.GetPhaserDrive());
                Assert.False(device.GetIsObrefenDevice());
                Assert.Equal(PrintingDeviceClr.DiscoveryTypesClr.DT_SNMPSweep, device.GetMethodOfDiscovery());
                Assert.Equal(PrintingDeviceClr.ColorSupportClr.MONO_PRINTER, device.GetColorSupport());
                // An address and a USB id that were never set read back as empty strings, not
                // null.
                Assert.Equal("", device.GetIPAddress());
                Assert.Equal("", device.GetUsbPnpId());

                using (var other = new PrintingDeviceClr())
                {
                    // Two new devices compare equal. IsNotNull on both afterwards shows the
                    // comparison leaves each operand usable.
                    Assert.True(device.op_Equality(other));
                    Assert.True(other.IsNotNull());
                    Assert.True(device.IsNotNull());
                }
            }
        }

        private static ModelToDiscoverClr Model(string name, string pnp = "p", string sysObjId = "1.3")
        {
            // Fixed defaults make two calls with the same arguments give equal models.
            return new ModelToDiscoverClr { m_sModelName = name, m_sUsbPnpId = pnp, m_sUsbVendorId = "v", m_sUsbProductId = "d", m_SysObjId = sysObjId };
        }

        [Fact]
        public void ModelsAreAddedOnceAndOrderedFieldByField()
        {
            var models = new ModelsToDiscoverClr();
            models.AddModelIfUniqueClr(Model("A"));
            models.AddModelIfUniqueClr(Model("A"));
            // This model differs only in SysObjId, which is enough to count it as unique.
            models.AddModelIfUniqueClr(Model("A", sysObjId: "1.4"));
            Assert.Equal(2, models.Count);
            Assert.True(models[0].op_Equality(Model("A")));
            Assert.False(models[0].op_Equality(models[1]));

            // Names are compared first and the PnP id decides ties. Equal models are not less than
            // each other, so the order is strict.
            Assert.True(Model("A", "z").op_LessThan(Model("B", "a")));
            Assert.True(Model("A", "a").op_LessThan(Model("A", "b")));
            Assert.True(models[0].op_LessThan(models[1]));
            Assert.False(models[1].op_LessThan(models[0]));
            Assert.False(Model("A").op_LessThan(Model("A")));
        }
    }
}
