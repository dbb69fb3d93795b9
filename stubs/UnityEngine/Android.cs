// Stand-in for the Unity engine (UnityEngine): Android Java bridge, which fails here as on any platform that is not Android.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { throw new Exception("AndroidJavaObject is only available on Android: " + className); }
		public T Get<T>(string fieldName) => throw new Exception("AndroidJavaObject is only available on Android");
		public T Call<T>(string methodName, params object[] args) => throw new Exception("AndroidJavaObject is only available on Android");
		public void Call(string methodName, params object[] args) => throw new Exception("AndroidJavaObject is only available on Android");
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
		public T GetStatic<T>(string fieldName) => throw new Exception("AndroidJavaClass is only available on Android");
	}
}
