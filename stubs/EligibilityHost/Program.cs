// Stand-in for the package installer host that loads eligibility components: creates the AW510H
// component, asks it, and prints the package name and whether it is eligible.
using System;

namespace EligibilityHost
{
    class Program
    {
        static void Main()
        {
            var component = new PackageEligibilityAW510H.PackageEligibilityAW510H();
            Console.WriteLine(component.PackageName + " eligible: " + component.IsEligible());
        }
    }
}
