/*
 * Provides one shared UserConfiguration instance through Context and lets callers update selected
 * settings in the background. SetUserConfig picks the property to set from a ConfigType value and
 * then raises UserConfigurationNotifyHandler, so subscribers hear of every call.
 */
using BusinessIntelligenceCollection.Collection;
using System;
using System.Threading.Tasks;

namespace BusinessIntelligenceCollection.ProxyImpl
{
    sealed class IUserConfiguration : UserConfiguration
    {
        #region Singleton Members  
        private static readonly Lazy<IUserConfiguration> LazyInstance = new Lazy<IUserConfiguration>(() =>
        {
            return new IUserConfiguration();
        });

        public static IUserConfiguration Context => LazyInstance.Value;
        public event EventHandler UserConfigurationNotifyHandler;

        #endregion Singleton Members  
        private IUserConfiguration() { }

        /// <summary>
        /// async void, so callers cannot await it; the update lands later on a thread-pool thread,
        /// where the event is also raised. A mismatched T gives null through the as casts, and a
        /// value Convert.ToBoolean rejects is swallowed. The finally block notifies even then, and
        /// also for types that have no case.
        /// </summary>
        internal async void SetUserConfig<T>(ConfigType typeId, T info)
        {
            await Task.Run(() =>
            {
                try
                {
                    switch (typeId)
                    {
                        case ConfigType.Language:
                            UILanguage = info as string;
                            break;
                        case ConfigType.CallerAppVersion:
                            CallerAppVersion = info as string;
                            break;
                        case ConfigType.CallerServiceVersion:
                            CallerServiceVersion = info as string;
                            break;
                        case ConfigType.GdprFlag:
                            GdprFlag = Convert.ToBoolean(info);
                            break;
                        case ConfigType.DeviceID:
                            DeviceID = info as string;
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception)
                {
                    
                }
                finally
                {
                    if (UserConfigurationNotifyHandler != null)
                        UserConfigurationNotifyHandler(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Returns this same singleton, typed as its base class.
        /// </summary>
        internal UserConfiguration ConfigurationInfo => this;
    }
}
