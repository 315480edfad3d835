// Stand-in for UnityEngine's AndroidJNI, AndroidJavaClass and AndroidJavaObject: off-device, every call throws.
using System;

namespace UnityEngine
{
	public static class AndroidJNI
	{
		static Exception Off() { return new Exception("AndroidJNI: not on an Android device"); }

		public static IntPtr FindClass(string name) { throw Off(); }
		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) { throw Off(); }
		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) { throw Off(); }
	}

	public class AndroidJavaObject : IDisposable
	{
		internal static Exception Off(string what) { return new Exception(what + ": not on an Android device"); }

		public AndroidJavaObject(string className, params object[] args) { throw Off("AndroidJavaObject"); }

		protected AndroidJavaObject() { }

		public T Get<T>(string fieldName) { throw Off("AndroidJavaObject"); }
		public void Set<T>(string fieldName, T val) { throw Off("AndroidJavaObject"); }
		public void Call(string methodName, params object[] args) { throw Off("AndroidJavaObject"); }
		public T Call<T>(string methodName, params object[] args) { throw Off("AndroidJavaObject"); }
		public T GetStatic<T>(string fieldName) { throw Off("AndroidJavaObject"); }
		public void CallStatic(string methodName, params object[] args) { throw Off("AndroidJavaObject"); }
		public T CallStatic<T>(string methodName, params object[] args) { throw Off("AndroidJavaObject"); }
		/// <summary>
		/// Dispose does nothing here. In Unity it releases the Java object's JNI global reference.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { throw Off("AndroidJavaClass"); }
	}
}
