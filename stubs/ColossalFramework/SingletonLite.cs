// Stand-in for the framework's plain-class singleton (created on first use).
namespace ColossalFramework
{
	public class SingletonLite<T> where T : new()
	{
		private static readonly object sLock = new object();

		private static T sInstance;

		private static bool sCreated;

		public static T instance
		{
			get
			{
				Ensure();
				return sInstance;
			}
		}

		public static bool exists => sCreated;

		public static void Ensure()
		{
			if (sCreated)
			{
				return;
			}
			lock (sLock)
			{
				if (!sCreated)
				{
					sInstance = new T();
					sCreated = true;
				}
			}
		}
	}
}
