/*
 * Runs as a scheduled check for an install manager update and, when one exists, downloads its
 * installer and launches it silently. Registry flag checks decide whether to run at all and which
 * update source to use. The update's version then decides whether an active user session is
 * required and which installer parameter is passed. Main returns 0 on every path except a missing
 * user session, where it returns 1459.
 */
using System;
using SOLRATRA.InstallManagerData.Interface;
using SOLRATRA.InstallManagerData.Factories;
using SOLRATRA.InstallManagerData.Classes;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Helpers;

namespace IMSilentUpdate
{
    class Program
    {
        const int ERROR_REQUIRES_INTERACTIVE_WINDOWSTATION = 1459;

        static int Main(string[] args)
        {
            IInstallManagerDataProvider dataProvider;
            IInstallManagerController imController;
            Metadata metaData = default;
            bool userConsentForArchon;
            InstallManagerParam installerCLI;

            dataProvider = ObjectFactory.NewInstallManagerDataProvider();
            dataProvider.Logger?.WriteLine("Scheduler Begin");

            if (FlagRegistryHelper.ProceedWithSOLRATRAUpdateThroughScheduler())
            {
                dataProvider.Logger?.WriteLine("Proceed with update check as more than 24 hours has elapsed since last check.");

                userConsentForArchon = FlagRegistryHelper.AskConsentForArchonUpgrade();
                // When consent was given but less than 24 hours have passed since it, the run
                // clears the last-run status and stops early with exit code 0.
                if (userConsentForArchon && !FlagRegistryHelper.Has24HoursElapsedSinceLastUserConsentForArchonMigration())
                {
                    FlagRegistryHelper.RemoveSOLRATRAUpdateLastRunStatus();
                    dataProvider.Logger?.WriteLine("Not proceeded with update check as 24 hours not elapsed since last user consent.");
                    return 0;
                }

                dataProvider.Logger?.WriteLine($"Using the {(userConsentForArchon ? "dynamic url mechanism" : "Intrepid url")} to check updates.");
                // The second argument is the negation of the consent flag, so consent selects the
                // dynamic URL lookup and its absence the fixed one, as the log line above states.
                if (dataProvider.isUpdateAvailable(out metaData, !userConsentForArchon))
                {
                    dataProvider.Logger?.WriteLine($"SOLRATRA Update available for version {metaData?.GetVersion()}.");

                    // If update version is greater than or equal to 6.0.0.0 check user session availability before we silently update to archon.
                    // If user session is not available installer fails with ERROR_REQUIRES_INTERACTIVE_WINDOWSTATION.
                    Version version6 = new Version("6.0.0.0");
                    
                    if(metaData?.GetVersion() >= version6)
                    {
                        if (!CheckUserSessionAvailability.isUserSessionActive())
                        {
                            dataProvider.Logger?.WriteLine("Not proceeded for IM Update as no active user session available.");
                            FlagRegistryHelper.RemoveSOLRATRAUpdateLastRunStatus();
                            return ERROR_REQUIRES_INTERACTIVE_WINDOWSTATION;
                        }
                    }

                    imController = ObjectFactory.NewInstallManagerController();
                    var file = imController.DownloadInstallManagerToTemp(metaData);
                    // A null or empty path means nothing is launched, and Main still logs the end
                    // and returns 0.
                    if (!string.IsNullOrEmpty(file))
                    {
                        installerCLI = metaData?.GetVersion() >= version6 ? InstallManagerParam.ArchonUpdateWithToast : InstallManagerParam.AllSilentWithToast;
                        imController.LaunchInstallerSilent(file, dataProvider.getCLIParam(installerCLI), true);
                    }
                }
            }

            dataProvider.Logger?.WriteLine("Scheduler End");

            return 0;
        }
    }
}
