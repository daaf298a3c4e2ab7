/*
 * Reads a level-description XML file from app assets and exposes its <level> entries, deserialized
 * with SerializerType.Cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.Res;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Data;

namespace Lantedor.Sollarel.Android.Core
{
	public class SlidingButtonLevelDescriptionsProvider
	{
		private readonly Lazy<IEnumerable<SlidingButtonLevelDescription>> m_lazyListDescription;

		public IEnumerable<SlidingButtonLevelDescription> LevelDescriptions => m_lazyListDescription.Value;

		public SlidingButtonLevelDescriptionsProvider(AssetManager assetManager, string assetFileName)
		{
			// Nothing is opened until LevelDescriptions is first read; later reads return the same
			// parsed array.
			m_lazyListDescription = new Lazy<IEnumerable<SlidingButtonLevelDescription>>(() => LoadDescriptionsFromAsset(assetManager, assetFileName));
		}

		private IEnumerable<SlidingButtonLevelDescription> LoadDescriptionsFromAsset(AssetManager assetManager, string assetFileName)
		{
			// The asset is read whole into a string, and the stream is closed before the Levels
			// array is returned.
			using (var assetStream = new StreamReader(assetManager.Open(assetFileName)))
			{
				return SerializationHelper.ParseXml<SlidingButtonLevelDescriptionList>(assetStream.ReadToEnd(), SerializerType.Cached).Levels;
			}
		}
	}
}
