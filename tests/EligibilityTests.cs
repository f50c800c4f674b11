/*
 * Checks the AW510H component against temporary USB device keys. Product id 4956 alone must not
 * make it eligible. Adding 4955 with an &MI_00 suffix must make it eligible, while the first key
 * still exists.
 */
using Xunit;

namespace IMSilentUpdate.Tests
{
    public class EligibilityTests
    {
        private const string USB_DEVICES_KEY = @"SYSTEM\CurrentControlSet\Enum\USB";

        [Fact]
        public void AW510HIsEligibleOnlyWithItsProductIdListed()
        {
            var component = new PackageEligibilityAW510H.PackageEligibilityAW510H();
            using (new RegistryValues().AddKey(USB_DEVICES_KEY + @"\VID_1234&PID_4956"))
            {
                Assert.False(component.IsEligible());
                using (new RegistryValues().AddKey(USB_DEVICES_KEY + @"\VID_1234&PID_4955&MI_00"))
                {
                    Assert.True(component.IsEligible());
                }
            }
        }
    }
}
