using System;
using System.Xml.Serialization;
using System.IO;

namespace Cavemen.Engine
{
	/// <summary>
	/// AnimationResource stores animation frame information, frame timing, as well as animation event timing.  Class
	/// can be instantiated or loaded from XML.
	/// </summary>
	public class AnimationResource
	{
		// simple class for serializing/deserializing an AnimationResource in xml..
		public class AnimationResourceConfig
		{
			/// <summary>
			/// KeyFrames, KeyFrameTimes, Events and EventTimes are read as parallel arrays, index
			/// for index.
			/// </summary>
			public float TotalTime;
			public string[] KeyFrames;
			public float[] KeyFrameTimes;
			public int[] Events;
			public float[] EventTimes;

			public AnimationResourceConfig()
			{
			}

			/// <summary>
			/// Copy-constructor.
			/// </summary>
			/// <param name="other"></param>
			public AnimationResourceConfig(AnimationResourceConfig other)
			{						
				// Every array is copied, so later changes to the source config do not reach this
				// resource; null arrays throw here.
				TotalTime = other.TotalTime;
				KeyFrames = new string[other.KeyFrames.Length];
				other.KeyFrames.CopyTo(KeyFrames, 0);
				KeyFrameTimes = new float[other.KeyFrameTimes.Length];
				other.KeyFrameTimes.CopyTo(KeyFrameTimes, 0);
				Events = new int[other.Events.Length];
				other.Events.CopyTo(Events, 0);
				EventTimes = new float[other.EventTimes.Length];
				other.EventTimes.CopyTo(EventTimes, 0);
			}

			/// <summary>
			/// Save a simple default config to given filename.
			/// </summary>
			/// <param name="filename"></param>
			public static void SaveDefault(string filename)
			{
				AnimationResourceConfig config = new AnimationResourceConfig();
				// Default: two frames switching at 2.5 s over 5 s, with event 0 raised at 2.5 s.
				config.TotalTime = 5.0f;
				config.KeyFrames = new string[2];
				config.KeyFrames[0] = "start.bmp";
				config.KeyFrames[1] = "end.bmp";
				config.KeyFrameTimes = new float[2];
				config.KeyFrameTimes[0] = 0.0f;
				config.KeyFrameTimes[1] = 2.5f;
				config.Events = new int[1];
				config.Events[0] = 0;
				config.EventTimes = new float[1];
				config.EventTimes[0] = 2.5f;
				SimpleXmlSerializer.Serialize(config, filename);
			}
		}

		public delegate CBitmap DBitmapLoader(string filename);

		private AnimationResourceConfig resourceConfig;
		private CBitmap[] frames = null;

		public float TotalTime
		{
			get
			{
				return resourceConfig.TotalTime;
			}
		}
		
		/// <summary>
		/// Frames are loaded once in Init; the array is indexed with the config's frame times.
		/// </summary>
		internal CBitmap[] KeyFrames
		{
			get
			{
				return frames;
			}
		}

		internal float[] KeyFrameTimes
		{
			get
			{
				return resourceConfig.KeyFrameTimes;
			}
		}

		internal int[] Events
		{
			get
			{
				return resourceConfig.Events;
			}
		}

		internal float[] EventTimes
		{
			get
			{
				return resourceConfig.EventTimes;
			}
		}

		internal AnimationResourceConfig AnimationResourceConfigRef
		{
			get
			{
				return resourceConfig;
			}
		}

		/// <summary>
		/// Construct an AnimationResource from a given resource config.  Uses loader to load images specified by KeyFrames in
		/// resource config.
		/// </summary>
		/// <param name="config"></param>
		/// <param name="loader"></param>
		public AnimationResource(AnimationResourceConfig config, DBitmapLoader loader)
		{
			// The passed config is copied so the caller may keep changing it.
			resourceConfig = new AnimationResourceConfig(config);
			// A null loader falls back to constructing each CBitmap from its filename.
			Init(loader != null ? loader : new DBitmapLoader(DefaultLoader));
		}

		/// <summary>
		/// Construct an AnimationResource from a serialized AnimationResourceConfig xml stream.  Use loader to load
		/// images specified by the KeyFrames section of the resource config.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="loader"></param>
		public AnimationResource(Stream stream, DBitmapLoader loader)
		{
			resourceConfig = (AnimationResourceConfig)SimpleXmlSerializer.Deserialize(stream);
			Init(loader != null ? loader : new DBitmapLoader(DefaultLoader));
		}

		/// <summary>
		/// Construct an AnimationResource from a serialized AnimationResourceConfig xml file.  Use loader to load
		/// images specified by the KeyFrames section of the resource config.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="loader"></param>
		public AnimationResource(string filename, DBitmapLoader loader)
		{
			resourceConfig = (AnimationResourceConfig)SimpleXmlSerializer.Deserialize(filename);
			Init(loader != null ? loader : new DBitmapLoader(DefaultLoader));
		}

		// load the key frame list in resource...
		private void Init(DBitmapLoader loader)
		{
			// One bitmap per KeyFrames entry, in the same order as KeyFrameTimes.
			frames = new CBitmap[resourceConfig.KeyFrames.Length];
			for(uint i=0; i<frames.Length; i++)
			{
				frames[i] = loader(resourceConfig.KeyFrames[i]);
			}
		}

		// loads CBitmaps with CBitmap constructor.
		private CBitmap DefaultLoader(string filename)
		{
			return new CBitmap(filename);
		}
	}
}
