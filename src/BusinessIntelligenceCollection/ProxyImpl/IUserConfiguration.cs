using System;
using System.Threading.Tasks;
using BusinessIntelligenceCollection.Collection;

namespace BusinessIntelligenceCollection.ProxyImpl
{
    /// <summary>
    /// This class serves as the WIN32 version implementation.
    /// </summary>
    internal sealed class IUserConfiguration: UserConfiguration
    {
        /// <summary>
        /// The property for retrieving the WIN32 user configuration implementation object.
        /// </summary>
        public static IUserConfiguration Context
        {
            get
            {
                return LazyInstance.Value;
            }
        }

        /// <summary>
        /// The event raised when the user configuration has been set.
        /// </summary>
        public event EventHandler UserConfigurationNotifyHandler;

        /// <summary>
        /// The private constructor that initializes all the required fields with default values.
        /// </summary>
        IUserConfiguration()
            :base()
        {
        }

        /// <summary>
        /// Establish host configuration value 
        /// </summary>
        /// <param name="typeId">host ConfigType</param>
        /// <param name="info">Config Data</param> 
        internal async void SetUserConfig<T>(Collection.ConfigType typeId, T info)
        {
            await Task.Run(() =>
            {
                try
                {
                    switch (typeId)
                    {
                        case ConfigType.Language:
                            // A non-string info becomes null through the as cast and clears the
                            // setting instead of failing.
                            UILanguage = (info as string);
                            break;
                        case ConfigType.CallerAppVersion:
                            CallerAppVersion = (info as string);
                            break;
                        case ConfigType.CallerServiceVersion:
                            CallerServiceVersion = (info as string);
                            break;
                        case ConfigType.GdprFlag:
                            // Convert.ToBoolean throws on values it cannot convert; the catch
                            // swallows it and GdprFlag keeps its old value.
                            GdprFlag = Convert.ToBoolean(info);
                            break;
                        case ConfigType.DeviceID:
                            DeviceID = (info as string);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Listeners are told in the finally, so they are notified even after a failed
                    // or ignored set, and on the pool thread, not the caller's.
                    if (UserConfigurationNotifyHandler != null)
                    {
                        UserConfigurationNotifyHandler(this, new EventArgs());
                    }
                }
            });
        }

        /// <summary>
        /// Establish host info
        /// </summary>
        internal UserConfiguration ConfigurationInfo
        {
            // Returns the singleton itself, not a copy, so later sets show through.
            get
            {
                return this;
            }
        }

        private static readonly Lazy<IUserConfiguration> LazyInstance = new Lazy<IUserConfiguration>(() =>
        {
            return new IUserConfiguration();
        });
    }
}
