/*
 * Configures a USB controller eligibility component for package AW510H, listing exactly one
 * eligible device identifier.
 */
using BaseEligibilityComponent;
using System.Collections.Generic;

namespace PackageEligibilityAW510H
{
    public class PackageEligibilityAW510H : EligibilityComponentBase_USBController
    {
        public PackageEligibilityAW510H()
        {
            // The constructor sets this list to that single identifier.
            eligibleDevices = new List<string>()
            {
                "0x4955"
            };

            this.packageName = "AW510H";
        }
    }
}
