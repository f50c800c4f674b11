using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BaseEligibilityComponent
{
    /// <summary>
    /// A package is eligible when a USB device with one of its product ids is known to the machine.
    /// </summary>
    public abstract class EligibilityComponentBase_USBController
    {
        private const string USB_DEVICES_KEY = @"SYSTEM\CurrentControlSet\Enum\USB";

        /// <summary>Accepted USB product ids, written like "0x4955".</summary>
        protected List<string> eligibleDevices = new List<string>();
        protected string packageName;

        public string PackageName
        {
            get { return packageName; }
        }

        public bool IsEligible()
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey usb = root.OpenSubKey(USB_DEVICES_KEY))
            {
                if (usb == null)
                {
                    return false;
                }
                List<int> productIds = eligibleDevices.Select(id => Convert.ToInt32(id, 16)).ToList();
                // Devices are listed as VID_vvvv&PID_pppp, sometimes with a suffix such as &MI_00.
                return usb.GetSubKeyNames()
                    .Select(name => Regex.Match(name, @"PID_([0-9A-F]{4})", RegexOptions.IgnoreCase))
                    .Any(match => match.Success && productIds.Contains(Convert.ToInt32(match.Groups[1].Value, 16)));
            }
        }
    }
}
