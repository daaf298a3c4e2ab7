using System;
using System.Runtime.Serialization;
using Lantedor.Mobile.Core.Android.Data;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Messaging;
using Xunit;

namespace Lantedor.Tests.MobileCoreAndroid
{
	[DataContract]
	public class StoredServer
	{
		[DataMember] public string Host { get; set; }
		[DataMember] public int Port { get; set; }
	}

	[Collection("MobileCoreAndroid")]
	public class PersistentStoreTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own bus and
		/// container.
		/// </summary>
		readonly IMessageBus m_bus = AndroidCoreSetup.NewContainer();

		[Fact]
		public void ValuesAndDataContractObjectsComeBackAndChangesArePublished()
		{
			var store = new PersistentStore();
			Assert.NotNull(store.MessageBus);
			string changedKey = null;
			var handler = new SubscriptionReferenceHandler<PersistentDataChangedMessage<StoredServer>>(m => changedKey = m.Key);
			m_bus.Subscribe(handler);

			store.Save("p003.port", 8100);
			store.Save("p003.server", new StoredServer { Host = "127.0.0.1", Port = 8100 });

			// A second store reads the same SharedPreferences file.
			var other = new PersistentStore();
			Assert.Equal(8100, other.Load<int>("p003.port"));
			Assert.Equal("127.0.0.1", other.Load<StoredServer>("p003.server").Host);
			// The assertion runs straight after Save, so the change message must have been
			// delivered before Save returned.
			Assert.Equal("p003.server", changedKey);
			// Remove returns the removed value. After it, Load gives the type's default, 0.
			Assert.Equal(8100, other.Remove<int>("p003.port"));
			Assert.Equal(0, other.Load<int>("p003.port"));
		}

		[Fact]
		public void WrongTypeAndUnsupportedTypesAreRefused()
		{
			var store = new PersistentStore();
			store.Save("p003.text", "not a number");

			// A stored string read as an int is a general error, not a type-support one.
			Assert.Equal(PersistentStoreExceptionCode.GeneralError, Assert.Throws<PersistentStoreException>(() => store.Load<int>("p003.text")).Code);
			// double and Version are not supported types, whether saving or loading.
			Assert.Equal(PersistentStoreExceptionCode.NotSupportedSerializerType, Assert.Throws<PersistentStoreException>(() => store.Save("p003.double", 1.5)).Code);
			Assert.Equal(PersistentStoreExceptionCode.NotSupportedSerializerType, Assert.Throws<PersistentStoreException>(() => store.Load<Version>("p003.version")).Code);
		}

		[Fact]
		public void ASaveIsPublishedWithoutReadingTheMessageBusFirst()
		{
			// MessageBus is not read before Save, so Save must obtain the bus itself.
			var store = new PersistentStore();
			string changedKey = null;
			var handler = new SubscriptionReferenceHandler<PersistentDataChangedMessage<StoredServer>>(m => changedKey = m.Key);
			m_bus.Subscribe(handler);

			store.Save("p003.server", new StoredServer { Host = "127.0.0.1", Port = 8100 });

			Assert.Equal("p003.server", changedKey);
			// The handler stays reachable up to here, so the check does not depend on when it
			// could be collected.
			GC.KeepAlive(handler);
		}
	}
}
