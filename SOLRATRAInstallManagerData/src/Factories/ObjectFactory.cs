/*
 * Hands out one shared, lazily created instance of each service and wires them together. The data
 * provider and every caller of NewUpdateMetadataManager therefore share one metadata manager and
 * its cached URLs. Each instance gets LoggerFactory.LoggerInstance as it stands at creation time.
 */
using SOLRATRA.InstallManagerData.Classes;
using SOLRATRA.InstallManagerData.Interface;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using System;

namespace SOLRATRA.InstallManagerData.Factories
{
    public class ObjectFactory
    {
        /// <summary>
        /// Captured once when the type initializes and used only to log failures inside the
        /// factory.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        private static IInstallManagerDataProvider installMgrDataProvider;
        private static IUpdateMetadataManager updateMetadataManager;
        private static IInstallManagerController installManagerController;

        public static IInstallManagerDataProvider NewInstallManagerDataProvider()
		{
            // If construction throws, the error is logged and null is returned. The field stays
            // null, so the next call tries again.
            if (installMgrDataProvider == null)
            {
                try
                {
                    // Reuses the shared metadata manager instead of building a new one, so its
                    // cached platform lookup and URLs are shared.
                    installMgrDataProvider = new InstallManagerDataProvider()
                    {
                        UpdateMetadataManager = NewUpdateMetadataManager(),
                        Logger = LoggerFactory.LoggerInstance
                    };
                }
                catch (Exception e)
                {
                    logger?.WriteError("ObjectFactory.NewInstallManagerDataProvider() Exception", null, e.ToString());
                }
            }
            return installMgrDataProvider;
		}

        public static IUpdateMetadataManager NewUpdateMetadataManager()
        {
            if(updateMetadataManager == null)
            {
                updateMetadataManager = new UpdateMetadataManager()
                {
                    Logger = LoggerFactory.LoggerInstance
                };
            }
            return updateMetadataManager;
        }

        public static IInstallManagerController NewInstallManagerController()
        {
            if(installManagerController == null)
            {
                installManagerController = new InstallManagerController()
                {
                    Logger = LoggerFactory.LoggerInstance
                };
            }
            return installManagerController;
        }
    }
}
