using System;
using BusinessIntelligenceCollection.ProxyImpl;

namespace BusinessIntelligenceCollection
{
    /// <summary>
    /// The Singleton Container for the tracking dispatcher
    /// </summary>
    public sealed class BusinessIntelligenceWin32Dispatcher
    {
        /// <summary>
        /// Lazy gives a thread-safe single instance, created on first access to Context.
        /// </summary>
        private static readonly Lazy<BusinessIntelligenceWin32Dispatcher> LazyInstance = new Lazy<BusinessIntelligenceWin32Dispatcher> (() =>
        {
            return new BusinessIntelligenceWin32Dispatcher();
        });


        /// <summary>
        /// Get the Singleton instance
        /// </summary>
        public static BusinessIntelligenceWin32Dispatcher Context
        {
            get
            {
                return LazyInstance.Value;
            }
        }
        
        /// <summary>
        /// The user configuration implementation
        /// </summary>
        internal IUserConfiguration _userConfigurationImpl = IUserConfiguration.Context;
        /// <summary>
        /// The private constructor that initializes all the required fields with default values
        /// </summary>
        BusinessIntelligenceWin32Dispatcher()
        {
            _recordDispatcher = new BusinessIntelligenceCollection.Collection.RecordDispatcher();
        }


        private Collection.RecordDispatcher _recordDispatcher;

        /// <summary>
        /// Get the BITrackingManager instance:
        ///     indicated function id to find specified event recorder
        /// </summary>
        /// <param name="recorder"></param>
        /// <returns>BITrackingManager object</returns>
        public Collection.BITrackingManager GetInstance(Collection.TrackingManagerID recorder)
        {
            return _recordDispatcher.GetInstance(recorder);
        }


        /// <summary>
        /// Get the BITrackingManager instance:
        ///     indicated function id to find specified event recorder
        /// </summary>
        /// <param name="id"></param>
        /// <returns>BITrackingManager object</returns>
        public Collection.BITrackingManager GetTrackingManager(Collection.TrackingManagerID id)
        {
            return _recordDispatcher.GetTrackingManager(id);
        }

        /// <summary>
        /// Set user configuration value, example, SetUserConfig&lt;string&gt;(Collection.ConfigType.DeviceID, "ABCDEF00000") 
        /// </summary>
        /// <param name="typeId">Collection::ConfigType</param>
        /// <param name="info">Config Data</param> 
        public void SetUserConfig <T>(Collection.ConfigType typeId, T info)
        {
            _userConfigurationImpl.SetUserConfig<T>(typeId, info);
        }

        /// <summary>
        /// Create a new unique id in system
        /// </summary> 
        /// <returns></returns>
        public string BIUUIDGenerator()
        {
            // Creates a new helper on each call; the id comes from BIGuidGenerator.
            Collection.BIUtilityHelper pHelper = new Collection.BIUtilityHelper();
            return pHelper.BIGuidGenerator();
        }
    }
}
