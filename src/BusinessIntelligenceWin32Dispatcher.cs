/*
 * Process-wide entry point that lazily creates one dispatcher. It forwards tracking-manager
 * requests to a RecordDispatcher and configuration updates to the user configuration context.
 * Lazy<T> in its default mode makes the first access to Context thread-safe, so every caller
 * shares one RecordDispatcher.
 */
using System;
using System.Collections.Concurrent;

using BusinessIntelligenceCollection.Collection;
using BusinessIntelligenceCollection.ProxyImpl;

namespace BusinessIntelligenceCollection
{
    public sealed class BusinessIntelligenceWin32Dispatcher
    {
        private static readonly Lazy<BusinessIntelligenceWin32Dispatcher> LazyInstance = new Lazy<BusinessIntelligenceWin32Dispatcher>(() => new BusinessIntelligenceWin32Dispatcher());

        private RecordDispatcher _recordDispatcher;
        internal IUserConfiguration _userConfigurationImpl = IUserConfiguration.Context;

        private BusinessIntelligenceWin32Dispatcher()
        {
            _recordDispatcher = new RecordDispatcher();
        }

        public static BusinessIntelligenceWin32Dispatcher Context
        {
            get { return LazyInstance.Value; }
        }

        /// <summary>
        /// GetInstance and GetTrackingManager both delegate to the same RecordDispatcher; any
        /// difference between them lies in that class.
        /// </summary>
        public BITrackingManager GetInstance(TrackingManagerID recorder)
        {
            return _recordDispatcher.GetInstance(recorder);
        }
        public BITrackingManager GetTrackingManager(TrackingManagerID id)
        {
            return _recordDispatcher.GetTrackingManager(id);
        }

        public void SetUserConfig<T>(ConfigType typeId, T info)
        {
            _userConfigurationImpl.SetUserConfig<T>(typeId, info);
        }
        
        /// <summary>
        /// Creates a new helper on each call and returns the identifier string it generates.
        /// </summary>
        public string BIUUIDGenerator()
        {
            BIUtilityHelper helper = new BIUtilityHelper();
            return helper.BIGuidGenerator();
        }
    }
}
