using System;
using System.Collections.Generic;
using System.Reflection;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Mobile.Core.Android.Data
{
    /// <summary>
    /// Persistent store implementation
    /// </summary>
    public class PersistentStore : IPersistentStore
    {
        /// <summary>
        /// Supported types.
        /// Primitives can be added here
        /// </summary>
        private static readonly Dictionary<Type, TypeCode> SupportedPrimitives = new Dictionary<Type, TypeCode> 
        {
            { typeof(int), TypeCode.Int32 },
            { typeof(string), TypeCode.String},
            { typeof(bool), TypeCode.Boolean},
            { typeof(float), TypeCode.Single},
            { typeof(long), TypeCode.Int64}
        };

        /// <summary>
        /// Store backend
        /// </summary>
        private readonly IAndroidStore m_androidStore;

        /// <summary>
        /// This field stays null until the MessageBus getter has run once; change notifications
        /// run the getter before publishing.
        /// </summary>
        private Lantedor.Mobile.Core.Messaging.IMessageBus m_messageBus;
        private bool m_messageBusInitialized = false;
        private object m_lockMessageBus = new object();

        /// <summary>
        /// Class constructor
        /// </summary>
        public PersistentStore()
        {
            // Get a reference to the underlying store
            m_androidStore = DependencyResolver.Container.Resolve<IAndroidStore>();
        }

        /// <summary>
        /// This method returns a copy of the data associated with the given key
        /// </summary>
        /// <typeparam name="T">Type of data to retrieve</typeparam>
        /// <param name="key">Key for the data</param>
        /// <returns>Requested data</returns>
        public T Load<T>(string key)
        {
            // Keys that are missing come back as the type's default: 0, false, 0.0f, 0L, or null
            // for strings.
            T returnValue = default(T);

            // Verify if is primitive supported type
            Type requestedType = typeof(T);
            if (SupportedPrimitives.ContainsKey(requestedType))
            {
                try
                {
                    switch (SupportedPrimitives[requestedType])
                    {
                        case TypeCode.Int32:
                            // The stored type must match the requested one; a key saved as another
                            // type makes the platform getter throw, which becomes a GeneralError.
                            returnValue = (T)Convert.ChangeType(m_androidStore.GetInt(key, default(int)), requestedType);
                            break;

                        case TypeCode.String:
                            returnValue = (T)Convert.ChangeType(m_androidStore.GetString(key, null), requestedType);
                            break;

                        case TypeCode.Boolean:
                            returnValue = (T)Convert.ChangeType(m_androidStore.GetBoolean(key, default(bool)), requestedType);
                            break;

                        case TypeCode.Single:
                            returnValue = (T)Convert.ChangeType(m_androidStore.GetFloat(key, default(float)), requestedType);
                            break;

                        case TypeCode.Int64:
                            returnValue = (T)Convert.ChangeType(m_androidStore.GetLong(key, default(long)), requestedType);
                            break;

                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    throw new PersistentStoreException(PersistentStoreExceptionCode.GeneralError, "Error loading primitive type", ex);
                }
            }
            else if (requestedType.GetTypeInfo().IsClass)
            {
                // Check serializer support, will throw exception if can't
                if (typeof(T).GetCustomTypeAttribute<System.Runtime.Serialization.DataContractAttribute>() == null)
                {
                    // Only DataContract classes are accepted because values are stored as
                    // DataContract XML strings.
                    throw new PersistentStoreException(PersistentStoreExceptionCode.NotSupportedSerializerType);
                }

                // for class types, we expect an XML for serialization
                string xml = m_androidStore.GetString(key, null);
                if (xml != null)
                {
                    // Load value from XML
                    MethodInfo method = typeof(SerializationHelper).GetTypeInfo().GetDeclaredMethod("ParseXml").MakeGenericMethod(new Type[] { requestedType });
                    try
                    {
                        // Reflection wraps the helper's failures in TargetInvocationException,
                        // which becomes the inner exception here.
                        returnValue = (T)method.Invoke(this, new object[] { xml, SerializerType.DataContractXml });
                    }
                    catch (Exception ex)
                    {
                        throw new PersistentStoreException(PersistentStoreExceptionCode.GeneralError, "Error deserializing stored value", ex);
                    }
                }
                else
                {
                    // A missing key yields a new instance, not null, so the type needs a public
                    // parameterless constructor.
                    returnValue = (T)Activator.CreateInstance(typeof(T));
                }
            }
            else
            {
                // Value types outside SupportedPrimitives, such as double or DateTime, are
                // rejected.
                throw new PersistentStoreException(PersistentStoreExceptionCode.NotSupportedSerializerType);
            }


            return returnValue;
        }

        /// <summary>
        /// This method returns a copy of the data associated with the given key
        /// Will also remove the entry from the store
        /// </summary>
        /// <typeparam name="T">Type of data to retrieve</typeparam>
        /// <param name="key">Key for the data</param>
        /// <returns>Requested data</returns>
        public T Remove<T>(string key)
        {
            T returnValue = this.Load<T>(key);
            // Load runs first, so a stored value that cannot be read throws and the key is not
            // removed.
            m_androidStore.Remove(key);
            return returnValue;
        }

        /// <summary>
        /// Saves the given data in the store
        /// </summary>
        /// <typeparam name="T">Type of data to store</typeparam>
        /// <param name="key">Key used to identify the data</param>
        /// <param name="data">Data to store</param>
        public void Save<T>(string key, T data)
        {
            Type dataType = typeof(T);
            // Verify if is primitive supported type
            if (SupportedPrimitives.ContainsKey(dataType))
            {
                switch (SupportedPrimitives[dataType])
                {
                    case TypeCode.Int32:
                        m_androidStore.SetInt(key, Convert.ToInt32(data));
                        break;

                    case TypeCode.String:
                        m_androidStore.SetString(key, Convert.ToString(data));
                        break;

                    case TypeCode.Boolean:
                        m_androidStore.SetBoolean(key, Convert.ToBoolean(data));
                        break;

                    case TypeCode.Single:
                        m_androidStore.SetFloat(key, Convert.ToSingle(data));
                        break;

                    case TypeCode.Int64:
                        m_androidStore.SetLong(key, Convert.ToInt64(data));
                        break;

                    default:
                        break;
                }

                // Subscribers are notified only after the value has been committed to the store.
                this.RaiseValueChanged<T>(key, data);
            }
            else if (dataType.GetTypeInfo().IsClass)
            {
                // Check serializer support, will throw exception if can't
                if (typeof(T).GetCustomTypeAttribute<System.Runtime.Serialization.DataContractAttribute>() == null)
                {
                    throw new PersistentStoreException(PersistentStoreExceptionCode.NotSupportedSerializerType);
                }

                // Save XML serialized value onto the store
                MethodInfo method = typeof(SerializationHelper).GetTypeInfo().GetDeclaredMethod("ToXml").MakeGenericMethod(new Type[] { dataType });
                // ToXml is also found by name, so it must keep that name and return an XElement.
                System.Xml.Linq.XElement xml = (System.Xml.Linq.XElement)method.Invoke(this, new object[] { data, SerializerType.DataContractXml });
                m_androidStore.SetString(key, xml.ToString());

                this.RaiseValueChanged<T>(key, data);
            }
            else
            {
                throw new PersistentStoreException(PersistentStoreExceptionCode.NotSupportedSerializerType);
            }
        }

        private void RaiseValueChanged<T>(string key, T data)
        {
            // The reference is copied under the lock and Publish is called outside it, so a slow
            // subscriber does not hold the lock.
            IMessageBus messageBus = null;
            lock (m_lockMessageBus)
            {
                messageBus = this.MessageBus;
            }

            if (messageBus != null)
            {
                messageBus.Publish(new PersistentDataChangedMessage<T>(this, key, data));
            }
        }

        public IMessageBus MessageBus
        {
            get
            {
                // If this is the first call to the property getter
                // try to resolve the message bus
                if (!m_messageBusInitialized)
                {
                    lock (m_lockMessageBus)
                    {
                        IMessageBus messageBus = m_messageBus;
                        // Resolution is tried only once; if no bus is registered at that first
                        // read, notifications stay off for the lifetime of this instance.
                        if(IoC.DependencyResolver.Container.TryResolve<IMessageBus>(out messageBus))
                        {
                            m_messageBus = messageBus;
                        }
                        m_messageBusInitialized = true;
                    }
                    
                }
                
                return m_messageBus;
            }
        }
    }
}
